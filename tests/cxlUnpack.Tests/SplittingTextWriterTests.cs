/*
 * Checks that SplittingTextWriter passes each write on to both target writers unchanged, whether a
 * string, a char, a line, a formatted line or an empty line.
 */
using System.IO;
using Lannevan.IO;
using Xunit;

namespace cxlUnpack.Tests
{
    public class SplittingTextWriterTests
    {
        [Fact]
        public void Writes_the_same_text_to_each_writer()
        {
            StringWriter first = new StringWriter(), second = new StringWriter();
            SplittingTextWriter writer = new SplittingTextWriter(first, second);

            writer.Write("a");
            writer.Write('b');
            writer.WriteLine("c");
            writer.WriteLine("{0}", 1);
            writer.WriteLine();

            // Uses the splitter's own NewLine, so the expected text holds whatever line end it
            // writes.
            string expected = "abc" + writer.NewLine + "1" + writer.NewLine + writer.NewLine;
            Assert.Equal(expected, first.ToString());
            Assert.Equal(expected, second.ToString());
        }
    }
}
