/*
 * Plain data holders for one match run and its per-product outcomes, with no logic of their own,
 * so every value comes from the code that fills the report. FAMReport carries the run's option
 * flags, the counts and coverage before and after, and gathers one FAMReportUpdate per outcome.
 */
using System;
using System.Collections.Concurrent;

namespace WeldeMex.AutoMatch.types
{
  /// <summary>The activity record of one client match run (fam_report).</summary>
  public class FAMReport
  {
    public DateTime startTime;
    public DateTime endTime;
    public int sellerID;
    public int clientID;
    public bool allClientProducts;
    public string treeID;
    public string tag;
    public string singleProductID;
    public bool isAllSellers;
    public bool isAllClientSellers;
    public bool isWidgetConfigured;
    public bool isTagSeller;
    public bool isSingleSeller;
    public bool isAudit;
    public bool isBypassThreshold;
    public bool isRecheckMatches;
    public bool isUseSaved;
    public bool isUseSearch;
    /// <summary>
    /// Held as a string, not a number, so any arithmetic on it needs parsing first.
    /// </summary>
    public string timeBetweenCallInSeconds;
    public int currentProductCount;
    public int numberOfMatchesBefore;
    public decimal percentCoverageBefore;
    public int numberOfMatchesAfter;
    public decimal percentCoverageAfter;
    public int matchesSuccessCount;
    public int matchesFailedCount;
    public long alexandriaContentStoreItemID;
    /// <summary>
    /// A ConcurrentBag lets several threads add outcomes without a lock. It keeps no insertion
    /// order and starts empty for each report.
    /// </summary>
    public ConcurrentBag<FAMReportUpdate> famReportUpdateList = new ConcurrentBag<FAMReportUpdate>();
  }

  /// <summary>The outcome of one product at one seller in a client match run (fam_report_update).</summary>
  public class FAMReportUpdate
  {
    public int productID;
    public bool success;
    public string debugHTML;
    public int productMatchID;
    public int matchPoints;
    public int errorMessageID;
  }
}
