/*
 * Checks that ByteUtility.ToString writes each byte as two upper-case hex digits separated by
 * spaces, so 10 and 255 become "0A FF".
 */
using CitiesXL.Content;
using Xunit;

namespace cxlUnpack.Tests
{
    public class ByteUtilityTests
    {
        [Fact]
        public void Bytes_are_written_as_spaced_hex_and_no_bytes_as_an_empty_string()
        {
            Assert.Equal("0A FF", ByteUtility.ToString(new byte[] { 10, 255 }));
            Assert.Equal("", ByteUtility.ToString(new byte[0]));
        }
    }
}
