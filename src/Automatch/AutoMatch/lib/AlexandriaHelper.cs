/*
 * Stores one collected page per call in the content store and returns the new row id, reporting
 * failure through the out parameters.
 */
using System;
using System.Configuration;
using Npgsql;

namespace WeldeMex.AutoMatch.lib
{
  /// <summary>The content store (content_store in the Alexandria database): keeps what was collected.</summary>
  public class AlexandriaHelper
  {
    /// <summary>
    /// The connection string is read when each instance is created, and Process creates a new
    /// instance for every page.
    /// </summary>
    private readonly MatchDBHelper _db = new MatchDBHelper(ConfigurationManager.ConnectionStrings["Alexandria"].ConnectionString);

    public long SaveDataToAlexandriaDataStore(string data, int sellerId, int productId, int productMatchId, DateTime dateCollected, string ipAddress, string url, out bool success, out string reason)
    {
      try
      {
        var contentStoreId = Convert.ToInt64(_db.Scalar("INSERT INTO content_store (content, seller_id, product_id, product_match_id, date_collected, ip_address, url) VALUES (@data, @sellerId, @productId, @productMatchId, @dateCollected, @ipAddress, @url) RETURNING content_store_id",
          ("data", data), ("sellerId", sellerId), ("productId", productId), ("productMatchId", productMatchId), ("dateCollected", dateCollected), ("ipAddress", ipAddress), ("url", url)));
        success = true;
        reason = string.Empty;
        return contentStoreId;
      }
      catch (NpgsqlException ex)
      {
        // Only database errors become -1, with the message as the reason; other exceptions pass to
        // the caller.
        success = false;
        reason = ex.Message;
        return -1;
      }
    }
  }
}
