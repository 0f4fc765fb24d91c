/*
 * Runs the Poll Queue button end to end against two rows seeded in ps_service_queue, which the
 * service client hands out oldest first. The test treats the first new throttle point in the
 * metrics file as the first poll that found the queue empty. It then waits three more seconds and
 * expects no second point. Finally it checks the finished log rows, the saved matches and product
 * 100's automatch flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoMatch.Tests
{
  public class PollQueueTests
  {
    private const string MetricsFile = "/tmp/automatch/metrics.txt";

    private static int ThrottlePoints()
    {
      // Counts the throttle measurement lines written so far. A missing file counts as 0.
      return File.Exists(MetricsFile) ? File.ReadAllLines(MetricsFile).Count(line => line.StartsWith("pollQueue_data2_throttle_flow")) : 0;
    }

    [Fact]
    public void PollQueueDrainsTheServiceQueueThenWaitsBetweenPolls()
    {
      Harness.Scalar("DELETE FROM ps_service_queue; DELETE FROM product_match WHERE product_id IN (100, 101); DELETE FROM automatch_log WHERE batch_id IN (7, 8); " +
                     "UPDATE product SET last_automatch = NULL, last_automatch_audit = NULL, queued_for_automatch = true WHERE product_id IN (100, 101); " +
                     "INSERT INTO ps_service_queue (product_id, seller_id, batch_id) VALUES (100, 0, 7), (101, 1, 8)");
      int pointsBefore = ThrottlePoints();
      var form = Harness.Open();

      Harness.Find<Button>(form, "_btnPollQueue").PerformClick();
      Harness.PumpUntil(() => ThrottlePoints() > pointsBefore);
      var firstEmptyPoll = DateTime.Now;
      Harness.PumpUntil(() => DateTime.Now > firstEmptyPoll.AddSeconds(3));
      Harness.Find<CheckBox>(form, "_cbExit").Checked = true;

      // Exactly one new point after more than three seconds means the poll following an empty one
      // waited longer than that.
      Assert.Equal(pointsBefore + 1, ThrottlePoints());
      // The batch 7 row, queued with seller 0, is logged as seller 0 with one match. The
      // product_match rows checked next show that this match was made at seller 1.
      Assert.Equal("7:0:1,8:1:1", Harness.Scalar("SELECT string_agg(batch_id || ':' || seller_id || ':' || match_count, ',' ORDER BY batch_id) FROM automatch_log WHERE batch_id IN (7, 8) AND ended IS NOT NULL"));
      Assert.Equal("100:1,101:1", Harness.Scalar("SELECT string_agg(product_id || ':' || seller_id, ',' ORDER BY product_id) FROM product_match WHERE product_id IN (100, 101)"));
      // Product 100 is no longer queued, and both its last automatch time and its last audit time
      // are set.
      Assert.Equal("100:false:true:true", Harness.Scalar("SELECT string_agg(product_id || ':' || queued_for_automatch || ':' || (last_automatch IS NOT NULL) || ':' || (last_automatch_audit IS NOT NULL), ',') FROM product WHERE product_id = 100"));
      Assert.Equal("1", Harness.Find<Label>(form, "_lblTotalProductsCount").Text);
      form.Hide();
    }
  }
}
