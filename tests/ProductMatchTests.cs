/*
 * Drives the Product tab through the form for product 100, for regional product 200, and for ids
 * that are unknown or not numeric. Each run is checked through the form's counters, the saved
 * product_match, content_store and automatch_log rows, and the audit file written to
 * /tmp/automatch/.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoMatch.Tests
{
  public class ProductMatchTests
  {
    [Fact]
    public void ProcessMatchesTheProductAtEachEligibleSellerAndWritesTheAudit()
    {
      Harness.Scalar("DELETE FROM product_match WHERE product_id = 100");
      // Starts one second early, so an audit file written within the same second still counts as
      // written by this run.
      var started = DateTime.Now.AddSeconds(-1);
      var form = Harness.Open();
      Harness.Find<TextBox>(form, "_tbProductId").Text = "100";

      Harness.Run(form);

      Assert.Equal("1", Harness.Find<Label>(form, "_lblMatchedCount").Text);
      // Product 100 matches at one of its three eligible sellers, 1, 2 and 3, and fails at the
      // other two.
      Assert.Equal("2", Harness.Find<Label>(form, "_lblFailedCount").Text);
      var match = Harness.Query("SELECT seller_id, url, price, match_points, content_store_id FROM product_match WHERE product_id = 100").Rows.Cast<System.Data.DataRow>().Single();
      Assert.Equal(1, match["seller_id"]);
      Assert.Equal("http://127.0.0.1:8765/sites/alpha/012345678905.html", match["url"]);
      Assert.Equal(19.99m, match["price"]);
      Assert.Equal(100, match["match_points"]);
      // The stored page content must include the product's name, which shows the matched page
      // itself was saved.
      Assert.Contains("Acme Widget Pro", (string)Harness.Scalar($"SELECT content FROM content_store WHERE content_store_id = {match["content_store_id"]}"));
      // The most recent finished log row for the product records one match.
      Assert.Equal(1, Harness.Scalar("SELECT match_count FROM automatch_log WHERE product_id = 100 AND ended IS NOT NULL ORDER BY automatch_log_id DESC LIMIT 1"));
      Assert.NotEqual(DBNull.Value, Harness.Scalar("SELECT last_automatch FROM product WHERE product_id = 100"));
      // Single fails if the run wrote no audit file named after product 100, or more than one.
      var audit = new DirectoryInfo("/tmp/automatch/").GetFiles("* - 100 Audit.html").Single(file => file.LastWriteTime >= started);
      Assert.Contains("_matchpoints", File.ReadAllText(audit.FullName));
      form.Hide();
    }

    [Fact]
    public void RegionalProductIsMatchedAtTheRegionalSellerOncePerPostalCode()
    {
      // Clears both tables, so the rows checked afterwards come only from this run.
      Harness.Scalar("DELETE FROM product_match WHERE product_id = 200; DELETE FROM automatch_product_seller_last_updated WHERE product_id = 200");
      var form = Harness.Open();
      Harness.Find<TextBox>(form, "_tbProductId").Text = "200";

      Harness.Run(form);

      var matches = Harness.Query("SELECT seller_id || ':' || postal_code || ':' || price FROM product_match WHERE product_id = 200 ORDER BY 1").Rows.Cast<System.Data.DataRow>().Select(row => row[0]);
      // The rows sort as text. Seller 1's non-regional match has an empty postal code, and seller
      // 5 has one match for each postal code, each with its own price.
      Assert.Equal(new object[] { "1::4.25", "5:10001:3.99", "5:90001:3.49" }, matches);
      Assert.Equal("2", Harness.Find<Label>(form, "_lblMatchedCount").Text);
      Assert.Equal("5", Harness.Find<Label>(form, "_lblSellerIdMatchStatsCurrent").Text);
      Assert.Contains(Harness.Find<Label>(form, "_lblPostalCodeValue").Text, new[] { "10001", "90001" });
      // The last-updated rows for product 200 are expected for sellers 1, 2 and 3 only. Seller 1
      // has result 1 with stored content; sellers 2 and 3 have result 5 with none.
      Assert.Equal("1:1:true,2:5:false,3:5:false", Harness.Scalar("SELECT string_agg(seller_id || ':' || result_code || ':' || (content_store_id > 0), ',' ORDER BY seller_id) FROM automatch_product_seller_last_updated WHERE product_id = 200"));
      form.Hide();
    }

    /// <summary>
    /// Covers an id with no product (999) and an id that is not a number ("abc"). Both must end the
    /// run with Process enabled again and write no log row for 999.
    /// </summary>
    [Theory]
    [InlineData("999")]
    [InlineData("abc")]
    public void UnknownOrNonNumericProductEndsTheRunWithoutLogging(string productId)
    {
      var form = Harness.Open();
      Harness.Find<TextBox>(form, "_tbProductId").Text = productId;

      Harness.Run(form);

      Assert.True(Harness.Find<Button>(form, "_btnProcess").Enabled);
      Assert.Equal(0L, Harness.Scalar("SELECT COUNT(*) FROM automatch_log WHERE product_id = 999"));
      form.Hide();
    }
  }
}
