/*
 * Checks WriteTextIndented. At IndentationLevel 2, every line except the first gets eight spaces,
 * and both \r\n and \n end a line. A given prefix replaces that indentation and also applies to
 * the first line.
 */
using Lannevan.Diagnostics;
using Xunit;

namespace cxlUnpack.Tests
{
    public class PlainTextReportTests
    {
        [Fact]
        public void WriteTextIndented_indents_the_lines_after_the_first_and_the_first_when_asked()
        {
            PlainTextReport report = new PlainTextReport();
            report.Writer.NewLine = "\n";
            report.IndentationLevel = 2;

            report.WriteTextIndented("one\r\ntwo\nthree");
            report.WriteTextIndented("four\nfive", true, "> ");

            Assert.Equal("one\n        two\n        three\n> four\n> five\n", report.GetReportText());
        }
    }
}
