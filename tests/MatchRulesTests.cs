/*
 * Calls MatchFinder directly, with no form, to check two things: the result of matching one
 * product at one seller, and which sellers each seller list returns for the seeded products. The
 * Process helper picks the seller's row from GetSellerList, runs ProcessOneSeller on it, and
 * returns the logger so that result codes can be checked. Each test first clears or seeds
 * product_match and automatch_product_seller_last_updated, because the outcomes depend on the
 * matches and update times already saved.
 */
using System.Data;
using System.Linq;
using WeldeMex.AutoMatch;
using WeldeMex.AutoMatch.Logging;
using WeldeMex.AutoMatch.types;
using Xunit;

namespace AutoMatch.Tests
{
  public class MatchRulesTests
  {
    private readonly MatchFinder _finder = new MatchFinder(Harness.ConnectionString, null);

    /// <summary>
    /// Passing a seller id narrows the list to that seller, and [0] throws if the seller is not
    /// listed. contentStoreId starts at 0 and is passed by reference; the value written back is not
    /// checked.
    /// </summary>
    private AutomatchProcessLogger Process(int productId, int sellerId, bool recheckMatches = false, bool useSavedUrl = false, string urlHint = "")
    {
      var logger = new AutomatchProcessLogger();
      var seller = _finder.GetSellerList(productId, true, true, sellerId, urlHint, logger, false)[0];
      long contentStoreId = 0;
      _finder.ProcessOneSeller(seller, recheckMatches, productId, 5, useSavedUrl, logger, ref contentStoreId);
      return logger;
    }

    private static string[] Ids(DataView sellers)
    {
      // Joins the seller id and the postal code. A non-regional row gives just the id, such as
      // "1", while a regional row gives, for example, "510001" for seller 5 at postal code 10001.
      return sellers.Cast<DataRowView>().Select(row => $"{row["sellerID"]}{row["postalCode"]}").ToArray();
    }

    [Fact]
    public void PagesScoreOnUpcMpnAndNameAndNeedAPrice()
    {
      Harness.Scalar("DELETE FROM product_match WHERE product_id IN (100, 101)");

      // For product 100 the expected results are: a match at seller 1, no match at seller 2, and
      // at seller 3 a page that matches but has no price, which gives noPricenoMatch.
      Assert.Equal((int)MatcherLogCode.MatchFound, Process(100, 1).GetResultCode());
      Assert.Equal((int)MatcherLogCode.noMatch, Process(100, 2).GetResultCode());
      Assert.Equal((int)MatcherLogCode.noPricenoMatch, Process(100, 3).GetResultCode());
      var byMpn = Process(101, 1);
      Assert.True(byMpn.IsSuccess);
      // Product 101 is matched at seller 1 through the page named after its MPN, BC-24.
      Assert.Contains("sites/alpha/BC-24.html", byMpn.ToString());
      Assert.Equal((int)MatcherLogCode.noMatch, Process(101, 2).GetResultCode());
      // Only the two successful matches are saved, each with the price read from its page.
      Assert.Equal("100:1:19.99,101:1:34.50", Harness.Scalar("SELECT string_agg(product_id || ':' || seller_id || ':' || price, ',' ORDER BY product_id) FROM product_match WHERE product_id IN (100, 101)"));
    }

    [Fact]
    public void RecheckDeletesAMatchThatNoLongerHolds()
    {
      // Seeds old matches that the test pages do not support: product 100 at seller 2 and product
      // 101 at seller 3.
      const string keepOldMatch = "DELETE FROM product_match WHERE product_id IN (100, 101); INSERT INTO product_match (product_id, seller_id, url, price, match_points) VALUES (100, 2, 'old', 1, 100), (101, 3, 'old', 1, 100)";
      Harness.Scalar(keepOldMatch);

      Process(100, 2, recheckMatches: false);
      // Without recheck, the existing match is left in place.
      Assert.Equal(1L, Harness.Scalar("SELECT COUNT(*) FROM product_match WHERE product_id = 100"));
      Process(100, 2, recheckMatches: true);
      Assert.Equal(0L, Harness.Scalar("SELECT COUNT(*) FROM product_match WHERE product_id = 100"));
      // At seller 3 the page fetch throws a WebException. The old match must survive that failure,
      // as the next assertion checks.
      Assert.Throws<System.Net.WebException>(() => Process(101, 3, recheckMatches: true));
      Assert.Equal(1L, Harness.Scalar("SELECT COUNT(*) FROM product_match WHERE product_id = 101"));
    }

    [Fact]
    public void UrlHintIsFollowedOnlyWithUseSaved()
    {
      Harness.Scalar("DELETE FROM product_match WHERE product_id = 100");
      // Seller 1's page for product 100, served by the local test web server, is offered as the
      // hint for seller 2.
      const string hint = "http://127.0.0.1:8765/sites/alpha/012345678905.html";

      Assert.False(Process(100, 2, useSavedUrl: false, urlHint: hint).IsSuccess);
      // With useSavedUrl the hinted page is fetched and matched, and its address is saved as
      // seller 2's match url.
      Assert.True(Process(100, 2, useSavedUrl: true, urlHint: hint).IsSuccess);
      Assert.Equal(hint, Harness.Scalar("SELECT url FROM product_match WHERE product_id = 100 AND seller_id = 2"));
    }

    [Fact]
    public void SellerListsKeepToEligibilityMatchesThresholdAndRegion()
    {
      // Seeds a saved match at seller 1, and last-updated times for seller 2 one hour ago and for
      // seller 3 two days ago.
      Harness.Scalar("DELETE FROM product_match WHERE product_id = 100; DELETE FROM automatch_product_seller_last_updated WHERE product_id = 100; " +
                     "INSERT INTO product_match (product_id, seller_id, url) VALUES (100, 1, 'saved'); " +
                     "INSERT INTO automatch_product_seller_last_updated (product_id, seller_id, updated) VALUES (100, 2, now() - interval '1 hour'), (100, 3, now() - interval '2 days')");
      var logger = new AutomatchProcessLogger();

      Assert.Equal(new[] { "1", "2", "3" }, Ids(_finder.GetSellerList(100, true, true, 0, "", logger, false)));
      // The saved match's url is returned in the seller row's url column.
      Assert.Equal("saved", _finder.GetSellerList(100, true, true, 1, "", logger, false)[0]["url"]);
      // With the third argument false, seller 1, which already has a match, is left out.
      Assert.Equal(new[] { "2", "3" }, Ids(_finder.GetSellerList(100, true, false, -1, "", logger, false)));
      // Seller 2, updated an hour ago, is left out, while seller 3, updated two days ago, stays
      // in.
      Assert.Equal(new[] { "1", "3" }, Ids(_finder.GetNonRegionalSellerList(100, false, true, 0, "", 0, logger)));
      // Asking for seller 2 by id still returns it despite its recent update.
      Assert.Equal(new[] { "2" }, Ids(_finder.GetSellerList(100, true, true, 2, "", logger, false)));
      Assert.Empty(Ids(_finder.GetSellerList(100, true, true, 4, "", logger, false)));
      // Seller 4 is missing from the form's sellers combo. It is returned only when the last
      // argument is true.
      Assert.Equal(new[] { "4" }, Ids(_finder.GetSellerList(100, true, true, 4, "", logger, true)));

      Assert.False(_finder.DoesProductHaveRegionalMatches(100, out _));
      // Product 200 has regional matches, and the call also gives the client id used by the two
      // regional lists below.
      Assert.True(_finder.DoesProductHaveRegionalMatches(200, out int clientId));
      Assert.Equal(new[] { "510001", "590001" }, Ids(_finder.GetRegionalSellerList(200, true, true, 0, clientId, logger)));
      Assert.Equal(new[] { "1" }, Ids(_finder.GetNonRegionalSellerList(200, true, true, 1, "", clientId, logger)));
    }
  }
}
