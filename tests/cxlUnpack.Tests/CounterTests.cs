/*
 * Checks the static Counter, which tallies names with case ignored and reports them ordered by
 * count. Both tests call Reset first because the tallies are shared process state. The Process
 * collection keeps xUnit from running them alongside the other tests in that collection.
 */
using System.Diagnostics;
using System.IO;
using Lannevan.Diagnostics;
using Xunit;

namespace cxlUnpack.Tests
{
    [Collection("Process")]
    public class CounterTests
    {
        [Fact]
        public void Counts_by_name_with_case_ignored_and_reports_the_least_counted_first()
        {
            Counter.Reset();
            Counter.Count("Alpha");
            Counter.Count("ALPHA");
            Counter.Count("beta");
            StringWriter report = new StringWriter();
            report.NewLine = "\n";

            Counter.WriteReport(report);

            // The first spelling seen, Alpha, is the one reported, and the smaller count comes
            // first.
            Assert.Equal("beta: 1\nAlpha: 2\n", report.ToString());
        }

        [Fact]
        public void ReportToDebug_reaches_a_debug_listener()
        {
            Counter.Reset();
            Counter.Count("gamma");
            StringWriter output = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(output);
            Debug.Listeners.Add(listener);
            try
            {
                Counter.ReportToDebug();
            }
            finally
            {
                // The listener is removed in finally so it does not stay attached for later tests.
                Debug.Listeners.Remove(listener);
            }

            Assert.Contains("gamma: 1", output.ToString());
        }
    }
}
