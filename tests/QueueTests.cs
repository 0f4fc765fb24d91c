/*
 * Drives the Emergency and Amazon Recheck tabs against rows seeded in emergency_match_queue and
 * amazon_recheck_queue. Each run is checked through the queue labels, the emptied queue tables,
 * the saved matches and the log rows. OpenOnTab checks Exit before it selects the tab, so a run
 * ends once the queue is empty. The last test unchecks Exit to see the waiting state, and sets a
 * 30-second interrupt on the test thread so that a blocked window fails the test instead of
 * hanging it.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace AutoMatch.Tests
{
  public class QueueTests
  {
    private static Form OpenOnTab(string tabPage)
    {
      var form = Harness.Open();
      Harness.Find<CheckBox>(form, "_cbExit").Checked = true;
      Harness.Find<TabControl>(form, "_tcMatching").SelectedTab = Harness.Find<TabPage>(form, tabPage);
      return form;
    }

    [Fact]
    public void EmergencyQueueIsDrainedAndEachPairMatched()
    {
      // Queues product 100 at seller 1, which has a matching page, and at seller 4, which is not
      // in the form's list of eligible sellers.
      Harness.Scalar("DELETE FROM emergency_match_queue; DELETE FROM product_match WHERE product_id = 100; DELETE FROM automatch_log WHERE product_id = 100; " +
                     "INSERT INTO emergency_match_queue (product_id, seller_id) VALUES (100, 1), (100, 4)");
      var form = OpenOnTab("_tpEmergencyMatching");

      Harness.Run(form);

      Assert.Equal("2", Harness.Find<Label>(form, "_lblTotalInQueueCount").Text);
      Assert.Equal(0L, Harness.Scalar("SELECT COUNT(*) FROM emergency_match_queue"));
      Assert.Equal("1", Harness.Scalar("SELECT string_agg(seller_id::text, ',') FROM product_match WHERE product_id = 100"));
      // Both pairs are logged: seller 1 with one match, and seller 4 with none.
      Assert.Equal("1:1,4:0", Harness.Scalar("SELECT string_agg(seller_id || ':' || match_count, ',' ORDER BY seller_id) FROM automatch_log WHERE product_id = 100 AND ended IS NOT NULL"));
      // content_store_id is bigint, hence the cast to long.
      Assert.True((long)Harness.Scalar("SELECT content_store_id FROM automatch_product_seller_last_updated WHERE product_id = 100 AND seller_id = 1") > 0);
      form.Hide();
    }

    [Fact]
    public void AmazonRecheckQueueIsDrainedAndEachPairMatched()
    {
      // Queues product 101 at seller 1, where it matches, and at seller 2, where it does not.
      Harness.Scalar("DELETE FROM amazon_recheck_queue; DELETE FROM product_match WHERE product_id = 101; " +
                     "INSERT INTO amazon_recheck_queue (product_id, seller_id) VALUES (101, 1), (101, 2)");
      var form = OpenOnTab("_tpAmazonRecheck");

      Harness.Run(form);

      Assert.Equal("1", Harness.Find<Label>(form, "_lblAmazonQueueCount").Text);
      Assert.Equal(0L, Harness.Scalar("SELECT COUNT(*) FROM amazon_recheck_queue"));
      Assert.Equal("1", Harness.Scalar("SELECT string_agg(seller_id::text, ',') FROM product_match WHERE product_id = 101"));
      Assert.Equal("1", Harness.Find<Label>(form, "_lblMatchedCount").Text);
      Assert.Equal("1", Harness.Find<Label>(form, "_lblFailedCount").Text);
      form.Hide();
    }

    [Fact]
    public void AQueuedPairThatCannotBeLoggedIsReported()
    {
      // No product 999 exists, so this pair cannot be matched or logged.
      Harness.Scalar("DELETE FROM emergency_match_queue; INSERT INTO emergency_match_queue (product_id, seller_id) VALUES (999, 1)");
      var form = OpenOnTab("_tpEmergencyMatching");

      Harness.Run(form);

      Assert.Equal("Error logging match", Harness.Find<Label>(form, "_lblQueueStatusMessage").Text);
      form.Hide();
    }

    [Theory]
    [InlineData("_tpEmergencyMatching")]
    [InlineData("_tpAmazonRecheck")]
    public void WithoutExitTheFormStaysResponsiveWhileItWaitsForTheNextRun(string tabPage)
    {
      Harness.Scalar("DELETE FROM emergency_match_queue; DELETE FROM amazon_recheck_queue");
      var form = OpenOnTab(tabPage);
      // Exit is unchecked again, so after the empty queue the form enters its wait for the next
      // run.
      Harness.Find<CheckBox>(form, "_cbExit").Checked = false;
      var formThread = System.Threading.Thread.CurrentThread;
      var started = DateTime.Now;

      // The timer fires once, after 30 seconds, and interrupts the test thread. A thread blocked
      // in a sleep or wait then gets a ThreadInterruptedException and the test fails. Disposing
      // the timer when Run returns cancels that interrupt.
      using (new System.Threading.Timer(_ => formThread.Interrupt(), null, 30000, System.Threading.Timeout.Infinite))
      {
        Harness.Run(form);
      }

      // Also fails if Run returned only after the 30-second limit.
      Assert.True(DateTime.Now < started.AddSeconds(30), "the window froze after the run");
      Assert.Equal("Sleeping for 2 hours", Harness.Find<Label>(form, "_lblTotalInQueueCount").Text);
      form.Hide();
    }
  }
}
