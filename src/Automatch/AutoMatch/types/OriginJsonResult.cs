namespace WeldeMex.AutoMatch.types
{
  /// <summary>The external IP service's answer: {"origin": "address"}.</summary>
  public class OriginJsonResult
  {
    public string Origin { get; set; }
  }
}
