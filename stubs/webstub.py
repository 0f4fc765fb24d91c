#!/usr/bin/env python3
"""Stand-in for the outside web services AutoMatch talks to, on 127.0.0.1:
the retailers' sites (static pages under stubs/sites/, at /sites/...), the external-IP echo service
(GET /ip gives {"origin": "<caller address>"}) and the Telegraf HTTP listener (POST /write appends the
body to the metrics file). Usage: webstub.py [port] [metrics file]"""
import json
import os
import sys
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
METRICS = sys.argv[2] if len(sys.argv) > 2 else "/tmp/automatch/metrics.txt"


class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        if self.path == "/ip":
            self.reply(200, json.dumps({"origin": self.client_address[0]}).encode(), "application/json")
        elif self.path.startswith("/sites/"):
            super().do_GET()
        else:
            self.send_error(404)

    def do_POST(self):
        if not self.path.startswith("/write"):
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with open(METRICS, "ab") as metrics:
            metrics.write(body)
        self.reply(204, b"", "text/plain")

    def reply(self, status, body, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    os.makedirs(os.path.dirname(METRICS), exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), partial(Handler, directory=HERE)).serve_forever()
