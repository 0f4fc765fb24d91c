/*
 * A list window for the seller IDs its caller hands over. The caller must set
 * UnprocessedSellersList before the form loads, since Load binds the list box to it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WeldeMex.AutoMatchTestHarness
{
  /// <summary>Lists the sellers of the current run that are not processed yet.</summary>
  public class UnprocessedSellers : Form
  {
    #region Private Controls
    private System.Windows.Forms.ListBox _lbSellers;
    #endregion

    public UnprocessedSellers()
    {
      InitializeComponent();
    }

    public List<int> UnprocessedSellersList { get; set; }

    private void InitializeComponent()
    {
      this._lbSellers = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      // 
      // _lbSellers
      // 
      this._lbSellers.Dock = System.Windows.Forms.DockStyle.Fill;
      this._lbSellers.Name = "_lbSellers";
      this._lbSellers.TabIndex = 0;
      // 
      // UnprocessedSellers
      // 
      this.ClientSize = new System.Drawing.Size(240, 300);
      this.Controls.Add(this._lbSellers);
      this.Name = "UnprocessedSellers";
      this.Text = "Unprocessed Sellers";
      this.Load += new System.EventHandler(this.UnprocessedSellers_Load);
      this.ResumeLayout(false);
    }

    private void UnprocessedSellers_Load(object sender, EventArgs e)
    {
      // The binding happens once here, so later changes to the list are not shown.
      _lbSellers.DataSource = UnprocessedSellersList;
    }
  }
}
