// Stand-in for the SelveRia.Metrics.Client package (not published): writes one point in InfluxDB line protocol to Telegraf's HTTP listener.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace SelveRia.Metrics.Client
{
  public class MetricsClientOptions
  {
    public Uri ServerBaseAddress { get; set; }
    public string Database { get; set; }
  }

  public class Point
  {
    public string Measurement { get; set; }
    public IDictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
    public IDictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();
  }

  public interface IMetricsClient
  {
    void Write(Point point);
  }

  public class TelegrafClient : IMetricsClient
  {
    private readonly MetricsClientOptions _options;

    public TelegrafClient(MetricsClientOptions options)
    {
      _options = options;
    }

    public void Write(Point point)
    {
      var tags = string.Concat(point.Tags.Select(t => $",{t.Key}={t.Value}"));
      var fields = string.Join(",", point.Fields.Select(f => $"{f.Key}={Format(f.Value)}"));
      using (var client = new WebClient())
      {
        client.UploadString(new Uri(_options.ServerBaseAddress, $"write?db={_options.Database}"), $"{point.Measurement}{tags} {fields}\n");
      }
    }

    private static string Format(object value)
    {
      return value is int || value is long ? $"{value}i" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
  }
}
