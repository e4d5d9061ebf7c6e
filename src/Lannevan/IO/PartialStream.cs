/*
 * Presents a read-only window of a given length into another stream, starting at the position that
 * stream held when the window was created. Position, Seek and Read translate between window
 * offsets and base positions and keep reads within Length. Writing, SetLength and Flush throw
 * NotSupportedException. Closing or disposing reaches the base stream only when LeaveOpen is
 * false, and the two-argument constructor leaves it open.
 */
using System;
using System.IO;

namespace Lannevan.IO
{
    public class PartialStream : Stream
    {
        private bool m_LeaveOpen;
        private Stream m_BaseStream;
        /// <summary>
        /// The base position that matches window offset 0.
        /// </summary>
        private long m_BaseStreamOffset;
        private long m_Length;

        public PartialStream(Stream stream, long length)
            : this(stream, length, true)
        { }

        public PartialStream(Stream stream, long length, bool leaveOpen)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (length < 0) throw new ArgumentOutOfRangeException("length");
            BaseStream = stream;
            BaseStreamOffset = stream.Position;
            m_Length = length;
            LeaveOpen = leaveOpen;

        }

        public bool LeaveOpen
        {
            get { return m_LeaveOpen; }
            set { m_LeaveOpen = value; }
        }

        public Stream BaseStream
        {
            get { return m_BaseStream; }
            private set { m_BaseStream = value; }
        }

        public long BaseStreamOffset
        {
            get { return m_BaseStreamOffset; }
            private set { m_BaseStreamOffset = value; }
        }

        public override bool CanRead
        {
            get { return BaseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return BaseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get { return m_Length; }
        }

        public long LengthRemaining
        {
            get { return Length - Position; }
        }


        public override long Position
        {
            get
            {
                // A window created with the base at 500 reports 20 when the base stands at 520.
                return BaseStream.Position - BaseStreamOffset;
            }
            set
            {
                // Length itself is allowed and marks the end of the window.
                if (value < 0 || value > Length) throw new ArgumentOutOfRangeException();
                BaseStream.Position = BaseStreamOffset + value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Caps the request at the bytes remaining and at int.MaxValue, which keeps the cast in
            // range. With Length 100 and Position 90, a request for 50 reads at most 10, and at
            // the end it asks for 0 bytes.
            return BaseStream.Read(
                buffer, offset,
                (int)Math.Min(count, Math.Min(LengthRemaining, int.MaxValue)));
        }

        /// <summary>
        /// Every origin is checked to land within 0 to Length; the base is moved to the absolute
        /// position and the window-relative position is returned. With Length 100, SeekOrigin.End
        /// and -10 move to window offset 90.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!BaseStream.CanSeek) throw new NotSupportedException();

            long pos = Position;

            switch (origin)
            {
                case SeekOrigin.Begin:
                    if (offset < 0) throw new ArgumentOutOfRangeException("offset");
                    if (offset > Length) throw new ArgumentOutOfRangeException("offset");
                    pos = BaseStreamOffset + offset;
                    break;
                case SeekOrigin.Current:
                    if (Position + offset < 0) throw new ArgumentOutOfRangeException("offset");
                    if (Position + offset > Length) throw new ArgumentOutOfRangeException("offset");
                    pos = BaseStreamOffset + Position + offset;
                    break;
                case SeekOrigin.End:
                    if (offset > 0) throw new ArgumentOutOfRangeException("offset");
                    if (Length + offset < 0) throw new ArgumentOutOfRangeException("offset");
                    pos = BaseStreamOffset + Length + offset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("origin");
            }

            BaseStream.Position = pos;
            return pos - BaseStreamOffset;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The base stream is closed only when the window does not leave it open.
        /// </summary>
        public override void Close()
        {
            if (!LeaveOpen)
                BaseStream.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (!LeaveOpen)
                BaseStream.Dispose();
        }

    }
}
