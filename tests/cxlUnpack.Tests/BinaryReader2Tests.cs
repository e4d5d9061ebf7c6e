using System.IO;
using Lannevan.IO;
using Xunit;

namespace cxlUnpack.Tests
{
    public class BinaryReader2Tests
    {
        [Fact]
        public void Offsets_move_on_from_the_initial_offset_until_the_stream_ends()
        {
            BinaryReader2 reader = new BinaryReader2(new MemoryStream(new byte[] { 1, 0, 0, 0, 2, 0 }), 100);

            Assert.Equal(1, reader.ReadInt32());
            Assert.Equal(104, reader.Offset);
            Assert.Equal(100, reader.OffsetBefore);
            Assert.Throws<EndOfStreamException>(() => reader.ReadInt32());
        }
    }
}
