/*
 * Opens the two secondary windows the harness form can show and checks them. ProductEdit, reached
 * through the product id link, must load product 101 and save an edited UPC. UnprocessedSellers,
 * reached through its button after a run, must list the sellers that the run did not get through.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WeldeMex.AutoMatchTestHarness;
using Xunit;

namespace AutoMatch.Tests
{
  public class WindowsTests
  {
    [Fact]
    public void ProductIdLinkOpensProductEditWhichSavesTheUpc()
    {
      var form = Harness.Open();
      Harness.Find<TextBox>(form, "_tbProductId").Text = "101";
      var link = Harness.Find<LinkLabel>(form, "_lnkLblProductId");

      // LinkLabel has no public way to raise a click, so the protected OnLinkClicked is invoked
      // through reflection with the first link. This raises LinkClicked as a user's click would.
      typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
      var edit = Application.OpenForms.OfType<ProductEdit>().Last();
      // Waits until the edit window has loaded the product, because its fields start empty.
      Harness.PumpUntil(() => Harness.Find<TextBox>(edit, "_tbProductName").Text != string.Empty);
      Assert.Equal("BC-24", Harness.Find<TextBox>(edit, "_tbMpn").Text);
      Harness.Find<TextBox>(edit, "_tbUpc").Text = "0712345678911";
      Harness.Find<Button>(edit, "_btnSave").PerformClick();

      try
      {
        Assert.Equal("0712345678911", Harness.Scalar("SELECT upc FROM product WHERE product_id = 101"));
      }
      finally
      {
        // Restores the seeded UPC even when the assertion fails, so that later tests see product
        // 101 unchanged.
        Harness.Scalar("UPDATE product SET upc = NULL WHERE product_id = 101");
        edit.Hide();
        form.Hide();
      }
    }

    [Fact]
    public void UnprocessedSellersListsTheSellersARunDidNotGetThrough()
    {
      var form = Harness.Open();
      Harness.Find<TextBox>(form, "_tbProductId").Text = "101";
      Harness.Run(form);
      object[] listed = null;
      // The test reads the list right after the click returns, so the reading and closing happen
      // in this WinForms timer. Its Tick runs on the UI thread while the dialog is showing.
      var timer = new Timer { Interval = 50 };
      timer.Tick += (sender, e) =>
      {
        var dialog = Application.OpenForms.OfType<UnprocessedSellers>().FirstOrDefault();
        if (dialog != null && dialog.Visible)
        {
          timer.Stop();
          listed = Harness.Find<ListBox>(dialog, "_lbSellers").Items.Cast<object>().ToArray();
          dialog.Close();
        }
      };
      timer.Start();

      Harness.Find<Button>(form, "_btnShowUnprocessed").PerformClick();

      // After the run for product 101, only seller 3 is listed, and it is listed as an int.
      Assert.Equal(new object[] { 3 }, listed);
      form.Hide();
    }
  }
}
