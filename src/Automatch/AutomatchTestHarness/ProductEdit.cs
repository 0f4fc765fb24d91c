/*
 * A small form that loads one product by ID, shows its name, UPC and MPN, and writes edits back
 * through MatchDBHelper on the "Avalon" connection. The constructor runs InitializeComponent
 * first, then the Load handler fills the boxes and Save sends the edited values.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using WeldeMex.AutoMatch;

namespace WeldeMex.AutoMatchTestHarness
{
  /// <summary>Shows a product's name, UPC and MPN and saves edits back.</summary>
  public class ProductEdit : Form
  {
    #region Declarations
    private readonly int _productId;
    private readonly MatchDBHelper _dbHelper;
    #endregion

    #region Private Controls
    private System.Windows.Forms.Label _lblProductName;
    private System.Windows.Forms.TextBox _tbProductName;
    private System.Windows.Forms.Label _lblUpc;
    private System.Windows.Forms.TextBox _tbUpc;
    private System.Windows.Forms.Label _lblMpn;
    private System.Windows.Forms.TextBox _tbMpn;
    private System.Windows.Forms.Button _btnSave;
    private System.Windows.Forms.Label _lblStatus;
    #endregion

    public ProductEdit(int productId)
    {
      InitializeComponent();
      _productId = productId;
      _dbHelper = new MatchDBHelper(ConfigurationManager.ConnectionStrings["Avalon"].ConnectionString);
      // Appends the ID, e.g. ID 42 gives "Product Edit : 42". It must come after
      // InitializeComponent, which sets the base title.
      Text += string.Format(" : {0}", productId);
    }

    private void InitializeComponent()
    {
      this._lblProductName = new System.Windows.Forms.Label();
      this._tbProductName = new System.Windows.Forms.TextBox();
      this._lblUpc = new System.Windows.Forms.Label();
      this._tbUpc = new System.Windows.Forms.TextBox();
      this._lblMpn = new System.Windows.Forms.Label();
      this._tbMpn = new System.Windows.Forms.TextBox();
      this._btnSave = new System.Windows.Forms.Button();
      this._lblStatus = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // _lblProductName
      // 
      this._lblProductName.AutoSize = true;
      this._lblProductName.Location = new System.Drawing.Point(12, 15);
      this._lblProductName.Name = "_lblProductName";
      this._lblProductName.Text = "Product Name:";
      // 
      // _tbProductName
      // 
      this._tbProductName.Location = new System.Drawing.Point(108, 12);
      this._tbProductName.Name = "_tbProductName";
      this._tbProductName.Size = new System.Drawing.Size(300, 20);
      this._tbProductName.TabIndex = 0;
      // 
      // _lblUpc
      // 
      this._lblUpc.AutoSize = true;
      this._lblUpc.Location = new System.Drawing.Point(12, 41);
      this._lblUpc.Name = "_lblUpc";
      this._lblUpc.Text = "UPC:";
      // 
      // _tbUpc
      // 
      this._tbUpc.Location = new System.Drawing.Point(108, 38);
      this._tbUpc.Name = "_tbUpc";
      this._tbUpc.Size = new System.Drawing.Size(300, 20);
      this._tbUpc.TabIndex = 1;
      // 
      // _lblMpn
      // 
      this._lblMpn.AutoSize = true;
      this._lblMpn.Location = new System.Drawing.Point(12, 67);
      this._lblMpn.Name = "_lblMpn";
      this._lblMpn.Text = "MPN:";
      // 
      // _tbMpn
      // 
      this._tbMpn.Location = new System.Drawing.Point(108, 64);
      this._tbMpn.Name = "_tbMpn";
      this._tbMpn.Size = new System.Drawing.Size(300, 20);
      this._tbMpn.TabIndex = 2;
      // 
      // _btnSave
      // 
      this._btnSave.Location = new System.Drawing.Point(333, 92);
      this._btnSave.Name = "_btnSave";
      this._btnSave.Size = new System.Drawing.Size(75, 23);
      this._btnSave.TabIndex = 3;
      this._btnSave.Text = "Save";
      this._btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // _lblStatus
      // 
      this._lblStatus.AutoSize = true;
      this._lblStatus.Location = new System.Drawing.Point(12, 97);
      this._lblStatus.Name = "_lblStatus";
      // 
      // ProductEdit
      // 
      this.ClientSize = new System.Drawing.Size(420, 127);
      this.Controls.Add(this._lblProductName);
      this.Controls.Add(this._tbProductName);
      this.Controls.Add(this._lblUpc);
      this.Controls.Add(this._tbUpc);
      this.Controls.Add(this._lblMpn);
      this.Controls.Add(this._tbMpn);
      this.Controls.Add(this._btnSave);
      this.Controls.Add(this._lblStatus);
      this.Name = "ProductEdit";
      this.Text = "Product Edit";
      this.Load += new System.EventHandler(this.ProductEdit_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void ProductEdit_Load(object sender, EventArgs e)
    {
      DataTable product = _dbHelper.GetProduct(_productId);
      if (product.Rows.Count == 0)
      {
        _lblStatus.Text = string.Format("No product with ID {0}.", _productId);
        // With no row, Save is disabled so no update is tried for an unknown ID.
        _btnSave.Enabled = false;
        return;
      }
      // Only the first row is used, and ToString turns a DBNull column into an empty string.
      _tbProductName.Text = product.Rows[0]["product_name"].ToString();
      _tbUpc.Text = product.Rows[0]["upc"].ToString();
      _tbMpn.Text = product.Rows[0]["mpn"].ToString();
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
      // Only the values sent are trimmed; the boxes keep the text as typed.
      bool saved = _dbHelper.UpdateProduct(_productId, _tbProductName.Text.Trim(), _tbUpc.Text.Trim(), _tbMpn.Text.Trim());
      _lblStatus.Text = saved ? "Saved." : "Not saved.";
    }
  }
}
