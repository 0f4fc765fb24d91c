/*
 * Exercises client matching in two ways: through the harness form, which is driven with Harness
 * and checked through its labels, database rows and audit files, and directly through
 * MatchFinder's client seller lists. Each form test opens a new form, selects the client matching
 * tab, and sets radio buttons and inputs. Harness.Run then presses Process and waits for the
 * elapsed label. Expected values come from the seeded test data: products 100, 101 and 200,
 * clients 1 and 2, sellers 1 to 3, and the regional postal codes 10001 and 90001.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using WeldeMex.AutoMatch;
using WeldeMex.AutoMatch.Logging;
using WeldeMex.AutoMatch.types;
using Xunit;

namespace AutoMatch.Tests
{
  public class ClientMatchTests
  {
    [Fact]
    public void ClientMatchOfAllProductsAtTheClientSellersSavesTheReport()
    {
      // Clears earlier matches so that the report's number_of_matches_before is 0 and the run has
      // to make both matches itself.
      Harness.Scalar("DELETE FROM product_match WHERE product_id IN (100, 101)");
      var form = Harness.Open();
      Harness.Find<TabControl>(form, "_tcMatching").SelectedTab = Harness.Find<TabPage>(form, "_tpClientMatching");
      var clients = Harness.Find<ComboBox>(form, "_comboBoxClients");
      // The clients combo fills after the form opens, so the test waits for both clients before it
      // selects client 2. Setting SelectedValue earlier would find no item to select.
      Harness.PumpUntil(() => clients.Items.Count == 2);
      clients.SelectedValue = 2;
      Harness.Find<RadioButton>(form, "_rbAllClientProducts").Checked = true;
      Harness.Find<RadioButton>(form, "_rbClientSellers").Checked = true;

      Harness.Run(form);

      // Two client products were matched at client 2's sellers. The totals label is expected to
      // read "2 / 2", and two matches are expected.
      Assert.Equal("2 / 2", Harness.Find<Label>(form, "_lblTotalProductsCount").Text);
      Assert.Equal("2", Harness.Find<Label>(form, "_lblTotalMatchesCount").Text);
      var report = Harness.Query("SELECT * FROM fam_report ORDER BY fam_report_id DESC LIMIT 1").Rows[0];
      Assert.Equal(2, report["client_id"]);
      Assert.True((bool)report["is_all_client_sellers"]);
      Assert.Equal(0, report["number_of_matches_before"]);
      Assert.Equal(2, report["number_of_matches_after"]);
      // With both products matched, the saved coverage is expected to be exactly 100.
      Assert.Equal(100m, report["percent_coverage_after"]);
      Assert.True((long)report["alexandria_content_store_item_id"] > 0);
      var updates = Harness.Query($"SELECT product_id, success, product_match_id, match_points FROM fam_report_update WHERE fam_report_id = {report["fam_report_id"]}").Rows.Cast<DataRow>().ToList();
      // Four update rows are expected: 2 products times client 2's 2 sellers (sellers 1 and 2, as
      // the seller list test shows). Exactly two of them succeed.
      Assert.Equal(4, updates.Count);
      // Each successful update must point at a saved match and carry at least 50 match points.
      // Failed rows are not checked.
      Assert.All(updates.Where(update => (bool)update["success"]), update => Assert.True((int)update["product_match_id"] > 0 && (int)update["match_points"] >= 50));
      Assert.Equal(2, updates.Count(update => (bool)update["success"]));
      form.Hide();
    }

    [Fact]
    public void SellerOptionsPickTheirSellers()
    {
      var finder = new MatchFinder(Harness.ConnectionString, null);
      var logger = new AutomatchProcessLogger();
      // Lists the sellers for product 100, by default for client 2, and returns the sellerID
      // values in the order the view gives them. The named arguments below fill only the input
      // that each option uses.
      string[] Ids(ClientSellerMatchOptions option, int clientId = 2, string widgetConfigId = null, int widgetTagId = 0, int sellerId = 0) =>
        finder.GetClientMatchSellerList(100, true, option, clientId, widgetConfigId, widgetTagId, sellerId, logger).Cast<DataRowView>().Select(row => row["sellerID"].ToString()).ToArray();

      Assert.Equal(new[] { "1", "2", "3" }, Ids(ClientSellerMatchOptions.AllSellers));
      Assert.Equal(new[] { "1", "2" }, Ids(ClientSellerMatchOptions.AllClientSellers));
      // Widget configuration "10" gives sellers 1 and 3, which is not the same set as client 2's
      // own sellers.
      Assert.Equal(new[] { "1", "3" }, Ids(ClientSellerMatchOptions.WidgetConfigured, widgetConfigId: "10"));
      Assert.Equal(new[] { "2" }, Ids(ClientSellerMatchOptions.TagSellers, widgetTagId: 21));
      Assert.Equal(new[] { "3" }, Ids(ClientSellerMatchOptions.SingleSeller, sellerId: 3));
      // The same option for client 1 gives only seller 1. This shows the list is filtered by
      // client.
      Assert.Equal(new[] { "1" }, Ids(ClientSellerMatchOptions.AllClientSellers, clientId: 1));
      // Regional product 200 gives one row for each postal code rather than one row for each
      // seller.
      var regional = finder.GetClientMatchRegionalSellerList(200, true, ClientSellerMatchOptions.AllClientSellers, 1, null, 0, 0, logger).Cast<DataRowView>();
      Assert.Equal(new[] { "10001", "90001" }, regional.Select(row => row["postalCode"].ToString()));
    }

    [Fact]
    public void TreeIdWithNoProductsSaysSoInTheAudit()
    {
      // Starts one second early, so an audit file written within the same second still counts as
      // new.
      var started = System.DateTime.Now.AddSeconds(-1);
      var form = Harness.Open();
      Harness.Find<TabControl>(form, "_tcMatching").SelectedTab = Harness.Find<TabPage>(form, "_tpClientMatching");
      Harness.Find<RadioButton>(form, "_rbSetOfProducts").Checked = true;
      Harness.Find<RadioButton>(form, "_rbTreeId").Checked = true;
      // No product has this tree id, so the run has nothing to match.
      Harness.Find<TextBox>(form, "_tbTreeId").Text = "no-such-tree";
      Harness.Find<RadioButton>(form, "_rbAllSellers").Checked = true;

      Harness.Run(form);

      // With no product, the audit file name carries 0 in place of a product id. Single fails if
      // no new file, or more than one, was written since the test started.
      var audit = new System.IO.DirectoryInfo("/tmp/automatch/").GetFiles("* - 0 Audit.html").Single(file => file.LastWriteTime >= started);
      Assert.Contains("No Products To Match On - Check your settings!", System.IO.File.ReadAllText(audit.FullName));
      form.Hide();
    }

    [Fact]
    public void NonNumericProductIdEndsTheRun()
    {
      var form = Harness.Open();
      Harness.Find<TabControl>(form, "_tcMatching").SelectedTab = Harness.Find<TabPage>(form, "_tpClientMatching");
      var clients = Harness.Find<ComboBox>(form, "_comboBoxClients");
      Harness.PumpUntil(() => clients.Items.Count == 2);
      Harness.Find<RadioButton>(form, "_rbProductId").Checked = true;
      Harness.Find<TextBox>(form, "_tbClientProductId").Text = "abc";
      Harness.Find<RadioButton>(form, "_rbAllSellers").Checked = true;

      Harness.Run(form);

      // The run ends with Process enabled again, which shows the run gave up on the input "abc"
      // and finished rather than hanging.
      Assert.True(Harness.Find<Button>(form, "_btnProcess").Enabled);
      form.Hide();
    }
  }
}
