/*
 * Holds the settings of one client match run: which products and sellers to use, the ids or tag
 * narrowing them, and the run flags.
 */
namespace WeldeMex.AutoMatch.types
{
  public class ClientMatchConfigDetails
  {
    public string ClientID { get; set; }
    public ClientProductMatchOptions ProductMatchOptions { get; set; }
    public ClientSellerMatchOptions SellerMatchOptions { get; set; }
    /// <summary>
    /// Kept as text, and GetClientSellers converts it to a number with 0 as the fallback.
    /// </summary>
    public string WidgetConfigID { get; set; }
    public int WidgetTagID { get; set; }
    public int SellerID { get; set; }
    public string ProductTag { get; set; }
    public string TreeID { get; set; }
    public string SingleProductID { get; set; }
    public bool IsAudit { get; set; }
    public bool IsBypassThreshold { get; set; }
    public bool IsRecheckMatches { get; set; }
    public bool IsUseSaved { get; set; }
    public bool IsUseSearch { get; set; }
    public string TimeBetweenCallInSeconds { get; set; }
  }
}
