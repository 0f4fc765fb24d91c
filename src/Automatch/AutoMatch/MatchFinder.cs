/*
 * Finds, for one product, which sellers' pages carry it and records those matches. The
 * seller-selection methods build one SQL query over eligible sellers, one row per regional postal
 * code, filtered by existing matches, the 24-hour last-run table and client selections. For each
 * chosen row, Process builds a search or saved URL, downloads the page and keeps it in the content
 * store. It then scores UPC, MPN and name hits plus a dollar price, upserts or deletes
 * product_match, and sets the logger's result code. Queue methods hand out work by deleting the
 * oldest queued row, and AuditMode gathers each logger's HTML into a shared buffer.
 */
using System;
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SelveRia.Metrics.Client;
using WeldeMex.AutoMatch.lib;
using WeldeMex.AutoMatch.Logging;
using WeldeMex.AutoMatch.types;
using WeldeMex.PSCommonLib.Lib;

namespace WeldeMex.AutoMatch
{
  /// <summary>Finds a product on the sellers' pages, scores each page and keeps the product matches.</summary>
  public class MatchFinder
  {
    #region Declarations
    private const int UpcPoints = 50;
    private const int MpnPoints = 30;
    private const int NamePoints = 20;
    /// <summary>
    /// Points add up per term found. UPC alone (50) meets the threshold, as do MPN plus name (30 +
    /// 20); MPN alone (30) or name alone (20) does not.
    /// </summary>
    private const int MatchThreshold = 50;
    private const string ClientSellers = "SELECT seller_id FROM client_seller WHERE user_affiliate_id = @selectionId";
    private const string WidgetSellers = "SELECT seller_id FROM widget_configuration_seller WHERE widget_configuration_id = @selectionId";
    private const string TagSellers = "SELECT seller_id FROM widget_configuration_tag_seller WHERE widget_configuration_tag_id = @selectionId";
    /// <summary>
    /// Takes the first dollar amount on the page. For "$ 1,299.99" the price group is "1,299.99",
    /// which is stored as 1299.99 once the commas are removed.
    /// </summary>
    private static readonly Regex PriceRegex = new Regex(@"\$\s*(?<price>\d[\d,]*(?:\.\d+)?)", RegexOptions.Compiled);

    private readonly MatchDBHelper _db;
    /// <summary>
    /// Shared by all Process calls, so it is read, appended and cleared under a lock on itself.
    /// </summary>
    private readonly StringBuilder _auditMessage = new StringBuilder();
    #endregion

    public MatchFinder(string connectionString, IMetricsClient metrics)
    {
      _db = new MatchDBHelper(connectionString);
    }

    public bool AuditMode { get; set; }

    public string IPAddress { get; set; }

    public string AuditMessage
    {
      get { lock (_auditMessage) { return _auditMessage.ToString(); } }
    }

    public void ClearAuditMessages()
    {
      lock (_auditMessage)
      {
        _auditMessage.Clear();
      }
    }

    #region Seller lists
    /// <summary>Whether the product belongs to a client that has regional sellers; clientId is that client.</summary>
    public bool DoesProductHaveRegionalMatches(int productId, out int clientId)
    {
      // Picks the lowest client id among clients that own the product and have at least one
      // regional seller. No such client gives no row, with 0 as the fallback, so the method
      // returns false.
      clientId = SafeCast.GetDBValue(_db.Scalar("SELECT cp.user_affiliate_id FROM client_product cp WHERE cp.product_id = @productId AND EXISTS (SELECT 1 FROM client_seller cs JOIN seller s ON s.seller_id = cs.seller_id " +
                                                "WHERE cs.user_affiliate_id = cp.user_affiliate_id AND s.is_regional) ORDER BY cp.user_affiliate_id LIMIT 1", ("productId", productId)), 0);
      return clientId > 0;
    }

    public DataView GetSellerList(int productId, bool bypassThreshold, bool recheckMatches, int sellerId, string urlHint, AutomatchProcessLogger logger, bool bypassSellerList)
    {
      // Non-regional sellers only. Only this entry point lets bypassSellerList admit an ineligible
      // seller equal to sellerId.
      return GetSellers(productId, recheckMatches, bypassThreshold, false, null, 0, sellerId, urlHint, bypassSellerList);
    }

    public DataView GetNonRegionalSellerList(int productId, bool bypassThreshold, bool recheckMatches, int sellerId, string urlHint, int clientId, AutomatchProcessLogger logger)
    {
      return GetSellers(productId, recheckMatches, bypassThreshold, false, null, 0, sellerId, urlHint);
    }

    public DataView GetRegionalSellerList(int productId, bool bypassThreshold, bool recheckMatches, int sellerId, int clientId, AutomatchProcessLogger logger)
    {
      // Regional sellers restricted to the client's sellers, one row per postal code.
      return GetSellers(productId, recheckMatches, bypassThreshold, true, ClientSellers, clientId, sellerId);
    }

    public DataView GetClientMatchSellerList(int productId, bool recheckMatches, ClientSellerMatchOptions sellerMatchOption, int clientId, string widgetConfigId, int widgetTagId, int sellerId, AutomatchProcessLogger logger)
    {
      return GetClientSellers(false, productId, recheckMatches, sellerMatchOption, clientId, widgetConfigId, widgetTagId, sellerId);
    }

    public DataView GetClientMatchNonRegionalSellerList(int productId, bool recheckMatches, ClientSellerMatchOptions sellerMatchOption, int clientId, string widgetConfigId, int widgetTagId, int sellerId, AutomatchProcessLogger logger)
    {
      return GetClientSellers(false, productId, recheckMatches, sellerMatchOption, clientId, widgetConfigId, widgetTagId, sellerId);
    }

    public DataView GetClientMatchRegionalSellerList(int productId, bool recheckMatches, ClientSellerMatchOptions sellerMatchOption, int clientId, string widgetConfigId, int widgetTagId, int sellerId, AutomatchProcessLogger logger)
    {
      return GetClientSellers(true, productId, recheckMatches, sellerMatchOption, clientId, widgetConfigId, widgetTagId, sellerId);
    }

    private DataView GetClientSellers(bool regional, int productId, bool recheckMatches, ClientSellerMatchOptions sellerMatchOption, int clientId, string widgetConfigId, int widgetTagId, int sellerId)
    {
      // Client runs always bypass the 24-hour threshold. Each option picks a seller subquery and
      // its id: WidgetConfigured with widgetConfigId "17" limits the list to that configuration's
      // sellers, SingleSeller narrows by sellerId, and any other option applies no narrowing.
      switch (sellerMatchOption)
      {
        case ClientSellerMatchOptions.AllClientSellers:
          return GetSellers(productId, recheckMatches, true, regional, ClientSellers, clientId, 0);
        case ClientSellerMatchOptions.WidgetConfigured:
          return GetSellers(productId, recheckMatches, true, regional, WidgetSellers, SafeCast.GetValue(widgetConfigId, 0), 0);
        case ClientSellerMatchOptions.TagSellers:
          return GetSellers(productId, recheckMatches, true, regional, TagSellers, widgetTagId, 0);
        case ClientSellerMatchOptions.SingleSeller:
          return GetSellers(productId, recheckMatches, true, regional, null, 0, sellerId);
        default:
          return GetSellers(productId, recheckMatches, true, regional, null, 0, 0);
      }
    }

    /// <summary>
    /// Eligible sellers (regional ones once per postal code), narrowed to sellerId when above 0 and to the selection when given;
    /// without recheckMatches those that already have a match are left out, without bypassThreshold those that checked the product in the last 24 hours.
    /// </summary>
    private DataView GetSellers(int productId, bool recheckMatches, bool bypassThreshold, bool regional, string selection, int selectionId, int sellerId, string urlHint = "", bool bypassSellerList = false)
    {
      // The postal code join fires only for regional sellers. The WHERE test that a postal code is
      // present exactly when is_regional is set drops regional sellers with no postal codes and
      // keeps each non-regional seller once, so a regional seller with three codes yields three
      // rows. A non-empty urlHint replaces the saved match URL in every row.
      var sql = "SELECT s.seller_id AS \"sellerID\", s.seller_name AS \"sellerName\", s.search_url AS \"searchUrl\", COALESCE(NULLIF(@urlHint, ''), pm.url) AS \"url\", COALESCE(spc.postal_code, '') AS \"postalCode\" " +
                "FROM seller s LEFT JOIN seller_postal_code spc ON s.is_regional AND spc.seller_id = s.seller_id " +
                "LEFT JOIN product_match pm ON pm.product_id = @productId AND pm.seller_id = s.seller_id AND pm.postal_code = COALESCE(spc.postal_code, '') " +
                "WHERE s.is_regional = @regional AND (spc.postal_code IS NOT NULL) = s.is_regional " +
                "AND (s.is_eligible OR (@bypassSellerList AND s.seller_id = @sellerId)) AND (@sellerId <= 0 OR s.seller_id = @sellerId) " +
                "AND (@recheckMatches OR pm.product_match_id IS NULL) " +
                "AND (@bypassThreshold OR NOT EXISTS (SELECT 1 FROM automatch_product_seller_last_updated lu WHERE lu.product_id = @productId AND lu.seller_id = s.seller_id AND lu.updated > now() - interval '24 hours')) " +
                (selection == null ? string.Empty : $"AND s.seller_id IN ({selection}) ") +
                "ORDER BY s.seller_id, spc.postal_code";
      // @selectionId is bound even when no selection is inlined, and is then unused.
      return _db.Query(sql, ("urlHint", urlHint ?? string.Empty), ("productId", productId), ("regional", regional), ("bypassSellerList", bypassSellerList), ("sellerId", sellerId),
        ("recheckMatches", recheckMatches), ("bypassThreshold", bypassThreshold), ("selectionId", selectionId)).DefaultView;
    }
    #endregion

    #region Matching
    /// <summary>
    /// Only this overload hands the content store id back to the caller.
    /// </summary>
    public void ProcessOneSeller(DataRowView seller, bool recheckMatches, int productId, int createdById, bool useSavedUrl, AutomatchProcessLogger logger, ref long contentStoreId, int waitTimeBetweenRequest = 0)
    {
      contentStoreId = Process(seller, recheckMatches, productId, createdById, useSavedUrl, string.Empty, logger, waitTimeBetweenRequest, null);
    }

    public void ProcessOneSeller(DataRowView seller, bool recheckMatches, int productId, int createdById, bool useSavedUrl, FAMReportUpdate famReportUpdate, AutomatchProcessLogger logger, int waitTimeBetweenRequest)
    {
      Process(seller, recheckMatches, productId, createdById, useSavedUrl, string.Empty, logger, waitTimeBetweenRequest, famReportUpdate);
    }

    public void ProcessOneSellerByPostalCode(DataRowView seller, bool recheckMatches, int productId, int createdById, bool useSavedUrl, string postalCode, AutomatchProcessLogger logger)
    {
      Process(seller, recheckMatches, productId, createdById, useSavedUrl, postalCode, logger, 0, null);
    }

    /// <summary>Downloads the seller's page for the product, keeps it in the content store, scores it and saves, updates or deletes the match; returns the content store id.</summary>
    private long Process(DataRowView seller, bool recheckMatches, int productId, int createdById, bool useSavedUrl, string postalCode, AutomatchProcessLogger logger, int waitTimeBetweenRequest, FAMReportUpdate famReportUpdate)
    {
      try
      {
        int sellerId = SafeCast.GetDBValue(seller["sellerID"], 0);
        // Rows[0] throws when the product does not exist, before anything is logged.
        DataRow product = _db.Query("SELECT product_name, upc, mpn FROM product WHERE product_id = @productId", ("productId", productId)).Rows[0];
        string name = SafeCast.GetDBValue(product["product_name"], string.Empty);
        string upc = SafeCast.GetDBValue(product["upc"], string.Empty);
        string mpn = SafeCast.GetDBValue(product["mpn"], string.Empty);
        string savedUrl = SafeCast.GetDBValue(seller["url"], string.Empty);
        // The search term prefers UPC, then MPN, then name, each used only when non-empty.
        string searchTerm = upc != string.Empty ? upc : mpn != string.Empty ? mpn : name;
        // searchUrl is a format string: {0} gets the escaped term and {1} the postal code, which
        // is empty for non-regional rows, so MPN "AB 12" becomes "AB%2012". A saved URL wins only
        // when useSavedUrl is set and one exists.
        string url = useSavedUrl && savedUrl != string.Empty ? savedUrl : string.Format(seller["searchUrl"].ToString(), Uri.EscapeDataString(searchTerm), postalCode);
        logger.Log("SellerID", sellerId);
        logger.Log("url", url);
        if (waitTimeBetweenRequest > 0)
        {
          // Pauses this thread for the given milliseconds before each request.
          Thread.Sleep(waitTimeBetweenRequest);
        }

        string page;
        using (var client = new WebClient { Encoding = Encoding.UTF8 })
        {
          // Download failures throw out of Process, and the finally block still adds the log to
          // the audit buffer.
          page = client.DownloadString(url);
        }
        // The page is stored before scoring, with match id -1 since no match exists yet. The
        // returned id, -1 if the store insert failed, is returned even when nothing matches.
        long contentStoreId = new AlexandriaHelper().SaveDataToAlexandriaDataStore(page, sellerId, productId, -1, DateTime.Now, IPAddress, url, out bool _, out string _);

        int matchPoints = Score(page, upc, UpcPoints) + Score(page, mpn, MpnPoints) + Score(page, name, NamePoints);
        Match price = PriceRegex.Match(page);
        logger.Log("_matchpoints", matchPoints);
        logger.Log("price", price.Success ? price.Groups["price"].Value : "none");
        // A missing price means no match whatever the points; only with a price are the points
        // compared with the threshold.
        if (!price.Success)
        {
          logger.SetResultCode(MatcherLogCode.noPricenoMatch);
        }
        else if (matchPoints < MatchThreshold)
        {
          logger.SetResultCode(MatcherLogCode.noMatch);
        }
        else
        {
          // Upsert keyed by product, seller and postal code. A rerun replaces the url, price,
          // points, creator and content id and returns the same product_match_id.
          int productMatchId = Convert.ToInt32(_db.Scalar("INSERT INTO product_match (product_id, seller_id, postal_code, url, price, match_points, created_by_id, content_store_id) VALUES (@productId, @sellerId, @postalCode, @url, @price, @matchPoints, @createdById, @contentStoreId) " +
                                                          "ON CONFLICT (product_id, seller_id, postal_code) DO UPDATE SET url = EXCLUDED.url, price = EXCLUDED.price, match_points = EXCLUDED.match_points, created_by_id = EXCLUDED.created_by_id, content_store_id = EXCLUDED.content_store_id, updated = now() RETURNING product_match_id",
            ("productId", productId), ("sellerId", sellerId), ("postalCode", postalCode), ("url", url), ("price", decimal.Parse(price.Groups["price"].Value.Replace(",", string.Empty), CultureInfo.InvariantCulture)),
            ("matchPoints", matchPoints), ("createdById", createdById), ("contentStoreId", contentStoreId)));
          logger.Log("ProductMatchID", productMatchId);
          logger.MatchSuccessful();
          if (famReportUpdate != null)
          {
            famReportUpdate.productMatchID = productMatchId;
            famReportUpdate.matchPoints = matchPoints;
          }
        }

        // When rechecking, an existing match for this product, seller and postal code is removed
        // unless this run just saved one, since every other branch set a non-success code.
        if (recheckMatches && !logger.IsSuccess)
        {
          _db.Execute("DELETE FROM product_match WHERE product_id = @productId AND seller_id = @sellerId AND postal_code = @postalCode", ("productId", productId), ("sellerId", sellerId), ("postalCode", postalCode));
        }
        return contentStoreId;
      }
      finally
      {
        if (AuditMode)
        {
          lock (_auditMessage)
          {
            // Appending the logger writes its HTML through ToString, and a horizontal rule
            // separates the entries.
            _auditMessage.Append(logger).Append("<hr/>");
          }
        }
      }
    }

    private static int Score(string page, string term, int points)
    {
      // An empty term would be found at index 0 of any page, so it scores 0 instead. Matching is a
      // case-insensitive substring search.
      return term != string.Empty && page.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0 ? points : 0;
    }
    #endregion

    #region Queues
    public int GetEmergencyMatchQueueCount()
    {
      return Convert.ToInt32(_db.Scalar("SELECT COUNT(*) FROM emergency_match_queue"));
    }

    /// <summary>Takes the oldest (id, product, seller) off the emergency queue; null when it is empty.</summary>
    public Tuple<int, int, int> GetNextEmergencyMatchPacket()
    {
      // The row is already deleted when returned, so a crash after this leaves the item off the
      // queue.
      DataRow row = TakeOldest("emergency_match_queue");
      return row == null ? null : Tuple.Create(Convert.ToInt32(row["id"]), Convert.ToInt32(row["product_id"]), Convert.ToInt32(row["seller_id"]));
    }

    public int GetAmazonRecheckMatchQueueCount()
    {
      return Convert.ToInt32(_db.Scalar("SELECT COUNT(*) FROM amazon_recheck_queue"));
    }

    /// <summary>Takes the oldest (id, product, seller) off the Amazon recheck queue; null when it is empty.</summary>
    public Tuple<long, int, int> GetNextAmazonRecheckMatchPacket()
    {
      DataRow row = TakeOldest("amazon_recheck_queue");
      // Ids from this queue are read as 64-bit values.
      return row == null ? null : Tuple.Create(Convert.ToInt64(row["id"]), Convert.ToInt32(row["product_id"]), Convert.ToInt32(row["seller_id"]));
    }

    private DataRow TakeOldest(string queueTable)
    {
      // One statement deletes and returns the lowest-id row. FOR UPDATE SKIP LOCKED makes
      // concurrent workers skip a row another is taking, so each row goes to one caller. The table
      // name is put into the SQL text, not bound.
      DataTable taken = _db.Query($"DELETE FROM {queueTable} WHERE id = (SELECT id FROM {queueTable} ORDER BY id LIMIT 1 FOR UPDATE SKIP LOCKED) RETURNING id, product_id, seller_id");
      return taken.Rows.Count == 0 ? null : taken.Rows[0];
    }
    #endregion
  }
}
