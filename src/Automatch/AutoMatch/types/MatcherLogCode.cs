/*
 * Matcher outcome codes; NotSet is 0, the enum's default value.
 */
namespace WeldeMex.AutoMatch.types
{
  public enum MatcherLogCode
  {
    NotSet,
    MatchFound,
    noMatch,
    noPricenoMatch,
    NoSellersToMatchOn,
    ExceptionThrown
  }
}
