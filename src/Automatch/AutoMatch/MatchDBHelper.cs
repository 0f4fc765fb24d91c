/*
 * Runs every AutoMatch database action as a parameterized SQL statement over a fresh connection
 * per call. Query, Scalar and Execute share CreateCommand, which binds the named parameters. The
 * public methods built on them record match runs in automatch_log and upsert the
 * per-product-and-seller last-run row that the 24-hour skip in seller selection reads. They also
 * stamp product audit and match times, list client data, and write match coverage reports with
 * their per-product rows.
 */
using System;
using System.Data;
using NLog;
using Npgsql;
using WeldeMex.AutoMatch.Logging;
using WeldeMex.AutoMatch.types;
using WeldeMex.PSCommonLib.Lib;

namespace WeldeMex.AutoMatch
{
  /// <summary>The AutoMatch database (PostgreSQL); result columns carry the names the harness reads.</summary>
  public class MatchDBHelper
  {
    private readonly string _connectionString;
    /// <summary>
    /// Used only to report failed log inserts, which are then swallowed.
    /// </summary>
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public MatchDBHelper(string connectionString)
    {
      _connectionString = connectionString;
    }

    #region Database access
    /// <summary>
    /// Fill opens and closes the connection itself when it is closed, so no Open call is needed
    /// here; the connection is disposed once the table is returned.
    /// </summary>
    internal DataTable Query(string sql, params (string Name, object Value)[] parameters)
    {
      using (var connection = new NpgsqlConnection(_connectionString))
      using (var adapter = new NpgsqlDataAdapter(CreateCommand(connection, sql, parameters)))
      {
        var table = new DataTable();
        adapter.Fill(table);
        return table;
      }
    }

    /// <summary>
    /// Returns the first column of the first row, or null when the statement produces no rows.
    /// </summary>
    internal object Scalar(string sql, params (string Name, object Value)[] parameters)
    {
      using (var connection = new NpgsqlConnection(_connectionString))
      {
        connection.Open();
        return CreateCommand(connection, sql, parameters).ExecuteScalar();
      }
    }

    /// <summary>
    /// Returns the affected row count, which the Update methods compare with 1.
    /// </summary>
    internal int Execute(string sql, params (string Name, object Value)[] parameters)
    {
      using (var connection = new NpgsqlConnection(_connectionString))
      {
        connection.Open();
        return CreateCommand(connection, sql, parameters).ExecuteNonQuery();
      }
    }

    private static NpgsqlCommand CreateCommand(NpgsqlConnection connection, string sql, (string Name, object Value)[] parameters)
    {
      var command = new NpgsqlCommand(sql, connection);
      foreach (var parameter in parameters)
      {
        // Null arguments are replaced with DBNull.Value so they reach the database as SQL NULL, as
        // with an absent batchId.
        command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
      }
      return command;
    }
    #endregion

    #region Start
    public int GetMinimumAutomatchRevision()
    {
      // MAX over an empty table gives NULL, and 0 is the fallback handed to SafeCast for that
      // case.
      return SafeCast.GetDBValue(Scalar("SELECT MAX(minimum_revision) FROM automatch_revision"), 0);
    }

    public DataTable GetAllEligibleSellerList()
    {
      // Prepends a pseudo-entry with id '-1' labelled '(All Sellers)' to the eligible sellers.
      // Both ids come back as text so the UNION column types agree.
      return Query("SELECT '-1' AS \"sellerID\", '(All Sellers)' AS \"sellerName\" UNION ALL (SELECT seller_id::text, seller_name FROM seller WHERE is_eligible ORDER BY seller_name)");
    }
    #endregion

    #region Match log
    /// <summary>
    /// Returns the new automatch_log_id from RETURNING. A database error is logged and turns into
    /// -1, while other exceptions pass to the caller.
    /// </summary>
    public int AutoMatchLogInsert(int productId, int sellerId, string processId, string version, string externalIp, int? batchId = null)
    {
      try
      {
        return Convert.ToInt32(Scalar("INSERT INTO automatch_log (product_id, seller_id, process_id, version, external_ip, batch_id) VALUES (@productId, @sellerId, @processId, @version, @externalIp, @batchId) RETURNING automatch_log_id",
          ("productId", productId), ("sellerId", sellerId), ("processId", processId), ("version", version), ("externalIp", externalIp), ("batchId", batchId)));
      }
      catch (NpgsqlException ex)
      {
        _logger?.Error($"AutoMatchLogInsert failed for product {productId}, seller {sellerId}: {ex.Message}");
        return -1;
      }
    }

    /// <summary>
    /// Stamps the end time and outcome on the row made by AutoMatchLogInsert. COALESCE keeps the
    /// stored batch id when batchId is null, so passing null after inserting with batch 12 leaves
    /// 12.
    /// </summary>
    public void AutoMatchLogUpdate(int automatchLogId, int resultCode, bool recheckMatches, int matchCount, int? batchId = null)
    {
      Execute("UPDATE automatch_log SET ended = now(), result_code = @resultCode, recheck_matches = @recheckMatches, match_count = @matchCount, batch_id = COALESCE(@batchId, batch_id) WHERE automatch_log_id = @automatchLogId",
        ("resultCode", resultCode), ("recheckMatches", recheckMatches), ("matchCount", matchCount), ("batchId", batchId), ("automatchLogId", automatchLogId));
    }

    /// <summary>
    /// Records the pair with result code NotSet.
    /// </summary>
    public void InsertAutomatchProductSellerLastUpdated(int productId, int sellerId, long contentStoreId, string processId, string externalIp, int? batchId = null)
    {
      SaveProductSellerLastUpdated(productId, sellerId, contentStoreId, processId, externalIp, batchId, (int)MatcherLogCode.NotSet);
    }

    public void UpdateProductLastMatchBySeller(int productId, int sellerId, long contentStoreId, string processId, string externalIp, int? batchId, AutomatchProcessLogger logger)
    {
      // Same upsert, but with the logger's current result code, so it must be called after the
      // match outcome is set on the logger.
      SaveProductSellerLastUpdated(productId, sellerId, contentStoreId, processId, externalIp, batchId, logger.GetResultCode());
    }

    private void SaveProductSellerLastUpdated(int productId, int sellerId, long contentStoreId, string processId, string externalIp, int? batchId, int resultCode)
    {
      // Keeps one row per product and seller pair. ON CONFLICT overwrites every stored field and
      // refreshes updated, the column GetSellers compares with the last 24 hours to skip recently
      // checked pairs.
      Execute("INSERT INTO automatch_product_seller_last_updated (product_id, seller_id, content_store_id, process_id, external_ip, batch_id, result_code) VALUES (@productId, @sellerId, @contentStoreId, @processId, @externalIp, @batchId, @resultCode) " +
              "ON CONFLICT (product_id, seller_id) DO UPDATE SET content_store_id = EXCLUDED.content_store_id, process_id = EXCLUDED.process_id, external_ip = EXCLUDED.external_ip, batch_id = EXCLUDED.batch_id, result_code = EXCLUDED.result_code, updated = now()",
        ("productId", productId), ("sellerId", sellerId), ("contentStoreId", contentStoreId), ("processId", processId), ("externalIp", externalIp), ("batchId", batchId), ("resultCode", resultCode));
    }
    #endregion

    #region Product
    public bool UpdateProductLastMatch(int productId)
    {
      // True only when exactly one product row changed; an unknown product id gives false.
      return Execute("UPDATE product SET last_automatch = now() WHERE product_id = @productId", ("productId", productId)) == 1;
    }

    public void UpdateProductLastMatchAudit(int productId)
    {
      Execute("UPDATE product SET last_automatch_audit = now() WHERE product_id = @productId", ("productId", productId));
    }

    public bool IsProductMatchAuditOk(int productId)
    {
      // True when the product was never audited or its last audit is over 30 days old. A missing
      // product gives no row, and false is the fallback for that.
      return SafeCast.GetDBValue(Scalar("SELECT last_automatch_audit IS NULL OR last_automatch_audit < now() - interval '30 days' FROM product WHERE product_id = @productId", ("productId", productId)), false);
    }

    public void UpdateProductQueuedForAutomatch(int productId)
    {
      // Clears the queued flag whatever its prior value.
      Execute("UPDATE product SET queued_for_automatch = false WHERE product_id = @productId", ("productId", productId));
    }

    public DataTable GetProduct(int productId)
    {
      return Query("SELECT product_name, upc, mpn FROM product WHERE product_id = @productId", ("productId", productId));
    }

    public bool UpdateProduct(int productId, string productName, string upc, string mpn)
    {
      // Empty upc or mpn strings are stored as NULL through NULLIF, while the name is stored as
      // given. True only when one row changed.
      return Execute("UPDATE product SET product_name = @productName, upc = NULLIF(@upc, ''), mpn = NULLIF(@mpn, '') WHERE product_id = @productId",
        ("productName", productName), ("upc", upc), ("mpn", mpn), ("productId", productId)) == 1;
    }
    #endregion

    #region Client
    public DataTable GetClients()
    {
      return Query("SELECT user_affiliate_id AS \"userAffiliateID\", customer_name AS \"customerName\" FROM client ORDER BY customer_name");
    }

    public DataTable GetProductTagsByClient(int clientId)
    {
      // DISTINCT with NULL tags removed returns each tag once, sorted by the first column.
      return Query("SELECT DISTINCT tag AS \"tag\" FROM client_product WHERE user_affiliate_id = @clientId AND tag IS NOT NULL ORDER BY 1", ("clientId", clientId));
    }

    public DataTable GetWidgetsByClient(int clientId)
    {
      return Query("SELECT widget_configuration_id AS \"userAffiliateWidgetConfigurationId\", configuration_name AS \"configurationName\" FROM widget_configuration WHERE user_affiliate_id = @clientId ORDER BY configuration_name", ("clientId", clientId));
    }

    public DataTable GetWidgetTagsByClient(string widgetConfigId)
    {
      // The configuration id arrives as text and is converted with SafeCast.GetValue, with 0 as
      // the fallback.
      return Query("SELECT widget_configuration_tag_id AS \"userAffiliateWidgetConfigurationTagId\", tag AS \"tag\" FROM widget_configuration_tag WHERE widget_configuration_id = @widgetConfigId ORDER BY tag", ("widgetConfigId", SafeCast.GetValue(widgetConfigId, 0)));
    }

    public DataTable GetSellerListByClientID(int clientId)
    {
      return Query("SELECT s.seller_id AS \"sellerID\", s.seller_name AS \"sellerName\" FROM client_seller cs JOIN seller s ON s.seller_id = cs.seller_id WHERE cs.user_affiliate_id = @clientId ORDER BY s.seller_name", ("clientId", clientId));
    }

    public DataTable GetClientProducts(string clientId)
    {
      return GetClientProducts(clientId, "TRUE", null);
    }

    public DataTable GetClientProductTreeProducts(string clientId, string treeId)
    {
      return GetClientProducts(clientId, "tree_id = @value", treeId);
    }

    public DataTable GetClientTagProducts(string clientId, string tag)
    {
      return GetClientProducts(clientId, "tag = @value", tag);
    }

    private DataTable GetClientProducts(string clientId, string condition, string value)
    {
      // The condition is pasted into the SQL text, while its value is always bound as @value, as
      // an empty string when null; with condition TRUE the value is bound but unused. For example,
      // GetClientTagProducts("5", "red") keeps client 5's rows whose tag is 'red'.
      return Query($"SELECT product_id AS \"plp_ID\" FROM client_product WHERE user_affiliate_id = @clientId AND {condition} ORDER BY product_id", ("clientId", SafeCast.GetValue(clientId, 0)), ("value", value ?? string.Empty));
    }

    /// <summary>How many of the client's products chosen by the option have a match (at the seller; seller 0: at any).</summary>
    public int GetNumberOfMatches(int sellerID, int clientID, ClientProductMatchOptions productMatchOption, string tag, string productTreeID)
    {
      // The TreeID and Tag options narrow by that field, and any other option counts all the
      // client's products. Both @treeId and @tag are always bound, empty when null.
      var condition = productMatchOption == ClientProductMatchOptions.TreeID ? "cp.tree_id = @treeId" : productMatchOption == ClientProductMatchOptions.Tag ? "cp.tag = @tag" : "TRUE";
      // COUNT(DISTINCT) counts a product once however many sellers or postal codes match it. For
      // example, a product matched at sellers 3 and 5 counts 1 for seller 0 and 1 for seller 3.
      return Convert.ToInt32(Scalar($"SELECT COUNT(DISTINCT pm.product_id) FROM product_match pm JOIN client_product cp ON cp.product_id = pm.product_id WHERE cp.user_affiliate_id = @clientId AND (@sellerId = 0 OR pm.seller_id = @sellerId) AND {condition}",
        ("clientId", clientID), ("sellerId", sellerID), ("treeId", productTreeID ?? string.Empty), ("tag", tag ?? string.Empty)));
    }

    public void SaveFamReport(FAMReport report)
    {
      // The report row is inserted first so its generated id can key the per-product rows below.
      var famReportId = Scalar("INSERT INTO fam_report (start_time, end_time, seller_id, client_id, all_client_products, tree_id, tag, single_product_id, is_all_sellers, is_all_client_sellers, is_widget_configured, is_tag_seller, is_single_seller, " +
                               "is_audit, is_bypass_threshold, is_recheck_matches, is_use_saved, is_use_search, time_between_call_in_seconds, current_product_count, number_of_matches_before, percent_coverage_before, number_of_matches_after, percent_coverage_after, " +
                               "matches_success_count, matches_failed_count, alexandria_content_store_item_id) VALUES (@startTime, @endTime, @sellerId, @clientId, @allClientProducts, @treeId, @tag, @singleProductId, @isAllSellers, @isAllClientSellers, @isWidgetConfigured, " +
                               "@isTagSeller, @isSingleSeller, @isAudit, @isBypassThreshold, @isRecheckMatches, @isUseSaved, @isUseSearch, @timeBetweenCallInSeconds, @currentProductCount, @numberOfMatchesBefore, @percentCoverageBefore, @numberOfMatchesAfter, " +
                               "@percentCoverageAfter, @matchesSuccessCount, @matchesFailedCount, @alexandriaContentStoreItemId) RETURNING fam_report_id",
        ("startTime", report.startTime), ("endTime", report.endTime), ("sellerId", report.sellerID), ("clientId", report.clientID), ("allClientProducts", report.allClientProducts), ("treeId", report.treeID), ("tag", report.tag),
        ("singleProductId", report.singleProductID), ("isAllSellers", report.isAllSellers), ("isAllClientSellers", report.isAllClientSellers), ("isWidgetConfigured", report.isWidgetConfigured), ("isTagSeller", report.isTagSeller),
        ("isSingleSeller", report.isSingleSeller), ("isAudit", report.isAudit), ("isBypassThreshold", report.isBypassThreshold), ("isRecheckMatches", report.isRecheckMatches), ("isUseSaved", report.isUseSaved), ("isUseSearch", report.isUseSearch),
        ("timeBetweenCallInSeconds", report.timeBetweenCallInSeconds), ("currentProductCount", report.currentProductCount), ("numberOfMatchesBefore", report.numberOfMatchesBefore), ("percentCoverageBefore", report.percentCoverageBefore),
        ("numberOfMatchesAfter", report.numberOfMatchesAfter), ("percentCoverageAfter", report.percentCoverageAfter), ("matchesSuccessCount", report.matchesSuccessCount), ("matchesFailedCount", report.matchesFailedCount),
        ("alexandriaContentStoreItemId", report.alexandriaContentStoreItemID));
      // Each update row is written on its own connection with no shared transaction, so an
      // exception part way leaves the report and the rows before it saved.
      foreach (var update in report.famReportUpdateList)
      {
        Execute("INSERT INTO fam_report_update (fam_report_id, product_id, success, debug_html, product_match_id, match_points, error_message_id) VALUES (@famReportId, @productId, @success, @debugHtml, @productMatchId, @matchPoints, @errorMessageId)",
          ("famReportId", famReportId), ("productId", update.productID), ("success", update.success), ("debugHtml", update.debugHTML), ("productMatchId", update.productMatchID), ("matchPoints", update.matchPoints), ("errorMessageId", update.errorMessageID));
      }
    }
    #endregion
  }
}
