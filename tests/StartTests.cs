/*
 * Opens the form and checks its starting state: the title with the machine name and ".1", the
 * audit, bypass-threshold and recheck boxes checked, and the sellers combo listing -1 followed by
 * sellers 1, 2, 3 and 5, with -1 selected.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoMatch.Tests
{
  public class StartTests
  {
    [Fact]
    public void FormOpensWithProcessIdInTitleAndTheEligibleSellers()
    {
      var form = Harness.Open();

      Assert.Equal($"AutoMatch Test Harness : {Environment.MachineName}.1", form.Text);
      Assert.True(Harness.Find<CheckBox>(form, "_cbAudit").Checked && Harness.Find<CheckBox>(form, "_cbBypassThreshold").Checked && Harness.Find<CheckBox>(form, "_cbRecheckMatches").Checked);
      var sellers = Harness.Find<ComboBox>(form, "_comboBoxSellers");
      var ids = sellers.Items.Cast<DataRowView>().Select(row => row["sellerID"].ToString()).ToList();
      // Seller 4 from the seeded data is not listed.
      Assert.Equal(new[] { "-1", "1", "2", "3", "5" }, ids);
      Assert.Equal("-1", sellers.SelectedValue);
      form.Hide();
    }
  }
}
