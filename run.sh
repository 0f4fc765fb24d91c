#!/usr/bin/env bash
# AutoMatch: installs what the machine lacks, starts PostgreSQL, the web stub and Xvfb (with openbox), builds, then
#   ./run.sh test    loads a fresh test database (automatch_test) and runs the tests under Mono
#   ./run.sh start   loads the sample database (automatch) the first time and starts the harness under Mono
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
RUNTIME=/tmp/automatch
export FONTCONFIG_FILE="$ROOT/stubs/fonts.conf"

install_missing() {
  local missing=()
  command -v mono >/dev/null && [ -e /usr/lib/mono/4.5/System.Windows.Forms.dll ] || missing+=(mono-complete)
  command -v Xvfb >/dev/null || missing+=(xvfb)
  command -v pg_ctlcluster >/dev/null || missing+=(postgresql)
  [ -e /usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf ] || missing+=(fonts-liberation)
  command -v openbox >/dev/null || missing+=(openbox)
  if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
  fi
}

start_services() {
  mkdir -p "$RUNTIME"
  local version cluster port status
  read -r version cluster port status _ < <(pg_lsclusters -h | head -n 1)
  if [ "$status" != online ]; then
    rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"
    pg_ctlcluster "$version" "$cluster" start
  fi
  until su postgres -c "psql -qtAc 'SELECT 1'" >/dev/null 2>&1; do sleep 1; done
  su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'automatch'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE ROLE automatch LOGIN PASSWORD 'automatch'\""
  if ! (echo >/dev/tcp/127.0.0.1/8765) 2>/dev/null; then
    nohup python3 stubs/webstub.py 8765 "$RUNTIME/metrics.txt" >"$RUNTIME/webstub.log" 2>&1 &
    until (echo >/dev/tcp/127.0.0.1/8765) 2>/dev/null; do sleep 0.2; done
  fi
  if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    if ! pgrep -f "Xvfb :99" >/dev/null; then
      rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
      nohup Xvfb :99 -screen 0 1280x1024x24 >"$RUNTIME/xvfb.log" 2>&1 &
      until [ -e /tmp/.X11-unix/X99 ]; do sleep 0.2; done
      nohup openbox >"$RUNTIME/openbox.log" 2>&1 &
    fi
  fi
}

# load_database NAME: a fresh database with the schema and the sample data
load_database() {
  su postgres -c "psql -qc 'DROP DATABASE IF EXISTS $1' -c 'CREATE DATABASE $1 OWNER automatch'" >/dev/null
  PGPASSWORD=automatch PGOPTIONS="-c client_min_messages=warning" psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U automatch -d "$1" \
    -f src/Automatch/AutoMatch/Database/schema.sql -f stubs/sample-data.sql >/dev/null
}

install_missing
start_services
case "${1:-}" in
  test)
    load_database automatch_test
    dotnet build tests/AutoMatch.Tests.csproj -c Release -nologo -v q
    runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
    mono "$runner" tests/bin/Release/net48/AutoMatch.Tests.dll -noshadow -parallel none
    ;;
  start)
    su postgres -c "psql -lqt" | cut -d '|' -f 1 | grep -qw automatch || load_database automatch
    dotnet build src/Automatch/AutomatchTestHarness/AutomatchTestHarness.csproj -c Release -nologo -v q
    cd src/Automatch/AutomatchTestHarness/bin/Release/net48
    exec mono AutomatchTestHarness.exe
    ;;
  *)
    echo "usage: ./run.sh test|start" >&2
    exit 2
    ;;
esac
