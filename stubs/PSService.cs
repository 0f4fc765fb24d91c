// Stand-in for the PS service (the server that hands work to AutoMatch instances): takes the oldest row of
// the ps_service_queue table in the Avalon database, and reports the caller at loopback.
using System;
using System.Configuration;
using Npgsql;

namespace WeldeMex.AutoMatch.PSService
{
  public class ProductSellerPair
  {
    public int? ProductId { get; set; }
    public int? SellerId { get; set; }
    public int? BatchId { get; set; }
  }

  public class PSServiceClient : IDisposable
  {
    private readonly NpgsqlConnection _connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Avalon"].ConnectionString);

    public ProductSellerPair GetNextClientAutoMatchPacket(Guid key)
    {
      return TakeOldest(true);
    }

    public ProductSellerPair GetNextNonClientAutoMatchPacket(Guid key)
    {
      return TakeOldest(false);
    }

    public string GetExternalIPAddress(string processId, Guid key)
    {
      return "127.0.0.1";
    }

    private ProductSellerPair TakeOldest(bool isClient)
    {
      _connection.Open();
      using (var command = new NpgsqlCommand("DELETE FROM ps_service_queue WHERE id = (SELECT id FROM ps_service_queue WHERE is_client = @isClient ORDER BY id LIMIT 1 FOR UPDATE SKIP LOCKED) RETURNING product_id, seller_id, batch_id", _connection))
      {
        command.Parameters.AddWithValue("isClient", isClient);
        using (var reader = command.ExecuteReader())
        {
          var pair = new ProductSellerPair();
          if (reader.Read())
          {
            pair.ProductId = reader.GetInt32(0);
            pair.SellerId = reader.GetInt32(1);
            pair.BatchId = reader.IsDBNull(2) ? (int?)null : reader.GetInt32(2);
          }
          return pair;
        }
      }
    }

    public void Dispose()
    {
      _connection.Dispose();
    }
  }
}
