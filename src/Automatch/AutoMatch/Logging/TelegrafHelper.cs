/*
 * Chooses a data sink address at random on every call, reading the setting afresh each time.
 */
using System;
using System.Configuration;

namespace WeldeMex.AutoMatch.Logging
{
  public static class TelegrafHelper
  {
    private static readonly Random Random = new Random();

    /// <summary>One entry, at random, of the comma-separated setting TelegrafDataSinkUris.</summary>
    public static string GetRandomTelegrafDataSinkUri()
    {
      // Empty pieces from doubled or trailing commas are dropped before choosing.
      var uris = ConfigurationManager.AppSettings["TelegrafDataSinkUris"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      return uris[Random.Next(uris.Length)].Trim();
    }
  }
}
