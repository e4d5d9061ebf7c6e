/*
 * Checks how TextCache reads texts. The trimmed lines of a text are joined with \r\n and blank
 * lines are skipped, and a repeated id replaces the earlier text. Ids match with case ignored
 * after a leading &, and an unknown id comes back as itself without the &.
 */
using System.IO;
using System.Text;
using CitiesXL.Content.Texts;
using Xunit;

namespace cxlUnpack.Tests
{
    public class TextCacheTests
    {
        [Fact]
        public void Texts_join_their_lines_and_a_later_id_replaces_the_earlier_text()
        {
            TextCache cache = new TextCache("en");
            string texts = "#FILE_VERSION 2\n#FIELD_ID CITY\nOld city\n#FIELD_ID GREETING\n  Hello \n\nworld\n#FIELD_ID CITY\nNew city\n";

            cache.ReadTexts(new MemoryStream(Encoding.ASCII.GetBytes(texts)));

            Assert.Equal("Hello\r\nworld", cache.GetText("GREETING"));
            Assert.Equal("New city", cache.GetText("&city"));
            Assert.Equal("UNKNOWN_ID", cache.GetText("&UNKNOWN_ID"));
        }
    }
}
