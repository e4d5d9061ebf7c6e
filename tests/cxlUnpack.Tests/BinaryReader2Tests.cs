/*
 * Checks that BinaryReader2 counts its offset from a given start value, and that it builds whole
 * values from a stream that returns fewer bytes than asked.
 */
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
            // The offset starts at 100. After four bytes, Offset is 104 and OffsetBefore keeps
            // 100. Only two bytes remain, which is too few for a second Int32.
            BinaryReader2 reader = new BinaryReader2(new MemoryStream(new byte[] { 1, 0, 0, 0, 2, 0 }), 100);

            Assert.Equal(1, reader.ReadInt32());
            Assert.Equal(104, reader.Offset);
            Assert.Equal(100, reader.OffsetBefore);
            Assert.Throws<EndOfStreamException>(() => reader.ReadInt32());
        }

        private class OneByteStream : MemoryStream
        {
            public OneByteStream(byte[] bytes) : base(bytes) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, System.Math.Min(count, 1));
            }
        }

        [Fact]
        public void Values_are_read_whole_from_a_stream_that_returns_one_byte_at_a_time()
        {
            // The bytes 1, 2, 0, 0 read little-endian give 1 + 2 × 256 = 513.
            Assert.Equal(513, new BinaryReader2(new OneByteStream(new byte[] { 1, 2, 0, 0 })).ReadInt32());
        }
    }
}
