/*
 * Collects one processing attempt's log as HTML lines and holds a single result code, both guarded
 * by a lock on the builder. Callers log labelled values and set the code directly or through the
 * shortcut methods. They then read IsSuccess, the numeric code for the database, or the HTML
 * through ToString.
 */
using System.Net;
using System.Text;
using WeldeMex.AutoMatch.types;

namespace WeldeMex.AutoMatch.Logging
{
  /// <summary>The HTML record of one seller's (or one run's) outcome; safe to use from several threads.</summary>
  public class AutomatchProcessLogger
  {
    private readonly StringBuilder _html = new StringBuilder();
    /// <summary>
    /// Starts as NotSet. Each later set replaces it, so the last code written wins.
    /// </summary>
    private MatcherLogCode _resultCode = MatcherLogCode.NotSet;

    public bool IsSuccess
    {
      get { lock (_html) { return _resultCode == MatcherLogCode.MatchFound; } }
    }

    public int GetResultCode()
    {
      lock (_html)
      {
        return (int)_resultCode;
      }
    }

    public void Log(string label, object value)
    {
      lock (_html)
      {
        // Only the value is HTML-encoded, and a null value prints as empty text.
        _html.AppendFormat("{0}: <font size=\"3\" color=\"RoyalBlue\" face=\"Cambria\"><b>{1}</b></font><br/>", label, WebUtility.HtmlEncode(value?.ToString()));
      }
    }

    public void SetResultCode(MatcherLogCode resultCode)
    {
      lock (_html)
      {
        _resultCode = resultCode;
      }
    }

    public void MatchSuccessful()
    {
      SetResultCode(MatcherLogCode.MatchFound);
    }

    public void NoSellersToMatchOn()
    {
      SetResultCode(MatcherLogCode.NoSellersToMatchOn);
      Log("Result", "No sellers to match on");
    }

    public void ExceptionThrown(string exception)
    {
      SetResultCode(MatcherLogCode.ExceptionThrown);
      Log("Exception", exception);
    }

    public void SetBatchId(int batchId)
    {
      Log("BatchID", batchId);
    }

    public override string ToString()
    {
      lock (_html)
      {
        return _html.ToString();
      }
    }
  }
}
