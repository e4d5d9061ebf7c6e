/*
 * Checks that TagSet keeps tags sorted with case ignored and drops empty tags. A later duplicate
 * such as ROAD after road is dropped, and Text joins the tags with semicolons.
 */
using CitiesXL.Content;
using Xunit;

namespace cxlUnpack.Tests
{
    public class TagSetTests
    {
        [Fact]
        public void Tags_stay_sorted_and_unique_with_case_ignored()
        {
            TagSet tags = new TagSet("road", "Bridge", "ROAD", "", "canal");

            Assert.Equal(new[] { "Bridge", "canal", "road" }, tags);
            Assert.False(tags.Add("BRIDGE"));
            Assert.Equal("Bridge;canal;road", tags.Text);

            Assert.True(tags.Remove("CANAL"));
            Assert.Equal("Bridge;road", tags.Text);
        }
    }
}
