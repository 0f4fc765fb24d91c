/*
 * Gives every test class one way to drive the harness form on the test thread and to read and
 * write the test database named "Avalon" in configuration. Open builds the form and waits until it
 * has loaded its sellers. Find locates controls by name. Run and PumpUntil click a button and pump
 * window messages until a condition holds. Query and Scalar run SQL on short-lived connections.
 * Parallel test runs are turned off because the tests reseed and assert on the same database rows.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Npgsql;
using WeldeMex.AutoMatchTestHarness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoMatch.Tests
{
  /// <summary>Drives the harness form as a user would, and reads the test database.</summary>
  internal static class Harness
  {
    public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["Avalon"].ConnectionString;

    public static AutomatchTestHarness Open()
    {
      // Installs a WinForms synchronization context on the test thread. Anything posted to it is
      // then run by the message pumping in PumpUntil.
      SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
      var form = new AutomatchTestHarness();
      PumpUntil(() => Find<ComboBox>(form, "_comboBoxSellers").Items.Count > 0);
      return form;
    }

    public static T Find<T>(Control form, string name) where T : Control
    {
      // Searches nested containers such as tab pages too. Single throws if no control, or more
      // than one control, has that name.
      return (T)form.Controls.Find(name, true).Single();
    }

    /// <summary>Presses Process (or another button) and pumps messages until the run has completed.</summary>
    public static void Run(Form form, string button = "_btnProcess")
    {
      Find<Button>(form, button).PerformClick();
      // Completion is recognised only when the elapsed label is no longer "0". A run that never
      // updates the label fails after the 90-second default.
      PumpUntil(() => Find<Label>(form, "_lblElapsed").Text != "0");
    }

    /// <summary>
    /// Checks the condition before each pump, so a condition that is already true returns at once.
    /// Otherwise it processes pending messages every 20 ms and fails the test after the given
    /// number of seconds.
    /// </summary>
    public static void PumpUntil(Func<bool> done, int seconds = 90)
    {
      var deadline = DateTime.Now.AddSeconds(seconds);
      while (!done())
      {
        Assert.True(DateTime.Now < deadline, "timed out waiting for the form");
        Application.DoEvents();
        Thread.Sleep(20);
      }
    }

    public static DataTable Query(string sql)
    {
      using (var adapter = new NpgsqlDataAdapter(sql, ConnectionString))
      {
        var table = new DataTable();
        adapter.Fill(table);
        return table;
      }
    }

    /// <summary>
    /// Returns the first column of the first row. PostgreSQL COUNT(*) is bigint, which is why
    /// callers compare against long values such as 0L. Tests also use this method to run
    /// multi-statement setup SQL whose result they ignore.
    /// </summary>
    public static object Scalar(string sql)
    {
      using (var connection = new NpgsqlConnection(ConnectionString))
      {
        connection.Open();
        return new NpgsqlCommand(sql, connection).ExecuteScalar();
      }
    }
  }
}
