/*
 * Builds a metrics point with the caller's measurement name, tagged with this machine's name and
 * carrying the product and seller ids as fields.
 */
using System;
using SelveRia.Metrics.Client;

namespace WeldeMex.AutoMatch.Logging
{
  public static class MeasurementComposer
  {
    public static Point CreateProcessThrottleRequest(string name, int productId, int sellerId)
    {
      var point = new Point { Measurement = name };
      point.Tags["host"] = Environment.MachineName;
      point.Fields["productId"] = productId;
      point.Fields["sellerId"] = sellerId;
      return point;
    }
  }
}
