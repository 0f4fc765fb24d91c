/*
 * Choices for a run: which client products to match, and against which sellers.
 */
namespace WeldeMex.AutoMatch.types
{
  public enum ClientProductMatchOptions
  {
    AllClientProducts,
    TreeID,
    Tag,
    ProductID
  }

  public enum ClientSellerMatchOptions
  {
    AllSellers,
    AllClientSellers,
    WidgetConfigured,
    TagSellers,
    SingleSeller
  }
}
