/*
 * Creates a new service client with its default constructor on every call.
 */
using WeldeMex.AutoMatch.PSService;

namespace WeldeMex.AutoMatch.Lib
{
  public static class SelveRiaServiceFactory
  {
    public static PSServiceClient Create(bool useSecondaryEndpoint)
    {
      return new PSServiceClient();
    }
  }
}
