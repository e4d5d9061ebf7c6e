/*
 * Reads fixed-size values from a stream while counting its own offset instead of asking the stream
 * for its position. Each typed read fills a 16-byte scratch buffer, converts it with BitConverter
 * in the machine's byte order and then advances Offset, keeping the prior value in OffsetBefore.
 */
using System;
using System.IO;

namespace Lannevan.IO
{
	public class BinaryReader2
	{
		public BinaryReader2(Stream stream)
			: this(stream, 0)
		{
		}

		/// <summary>
		/// Sixteen bytes is the largest single read, used by ReadGuid.
		/// </summary>
		private byte[] m_Buffer = new byte[16];

		public BinaryReader2(Stream stream, long initialOffset)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			m_BaseStream = stream;
			m_Offset = initialOffset;
		}

		private Stream m_BaseStream;
		public Stream BaseStream
		{
			get
			{
				return m_BaseStream;
			}
		}

		private long m_Offset;
		public long Offset
		{
			get
			{
				return m_Offset;
			}
			set
			{
				// Assigning Offset only changes the count and does not seek BaseStream; it also
				// sets OffsetBefore to -1, whereas before any read or assignment OffsetBefore is
				// 0.
				m_Offset = value;
				m_OffsetBefore = -1;
			}
		}

		private long m_OffsetBefore;
		public long OffsetBefore
		{
			get
			{
				return m_OffsetBefore;
			}
			private set
			{
				m_OffsetBefore = value;
			}
		}

		private void IncrementOffset(long value)
		{
			// With an initial offset of 100, ReadInt32 leaves Offset at 104 and OffsetBefore at
			// 100.
			m_OffsetBefore = m_Offset;
			m_Offset += value;
		}

		private int ReadBuffer(int length)
		{
			int lengthRead = 0;
			int lengthCurrent;
			// Stream.Read may return fewer bytes than asked, so this loops until the count is met
			// or the stream returns 0, and the caller checks the total.
			while (lengthRead < length && (lengthCurrent = BaseStream.Read(m_Buffer, lengthRead, length - lengthRead)) > 0)
				lengthRead += lengthCurrent;

			return lengthRead;
		}

		public short ReadInt16()
		{
			// A short read throws EndOfStreamException without moving Offset, though the bytes
			// already taken from the stream stay consumed.
			if (ReadBuffer(2) != 2)
				throw new EndOfStreamException();

			short value = BitConverter.ToInt16(m_Buffer, 0);
			IncrementOffset(2);

			return value;
		}

		public ushort ReadUInt16()
		{
			if (ReadBuffer(2) != 2)
				throw new EndOfStreamException();

			ushort value = BitConverter.ToUInt16(m_Buffer, 0);
			IncrementOffset(2);

			return value;
		}

		public int ReadInt32()
		{
			if (ReadBuffer(4) != 4)
				throw new EndOfStreamException();

			int value = BitConverter.ToInt32(m_Buffer, 0);
			IncrementOffset(4);

			return value;
		}

		public uint ReadUInt32()
		{
			if (ReadBuffer(4) != 4)
				throw new EndOfStreamException();

			uint value = BitConverter.ToUInt32(m_Buffer, 0);
			IncrementOffset(4);

			return value;
		}

		public long ReadInt64()
		{
			if (ReadBuffer(8) != 8)
				throw new EndOfStreamException();

			long value = BitConverter.ToInt64(m_Buffer, 0);
			IncrementOffset(8);

			return value;
		}

		public ulong ReadUInt64()
		{
			if (ReadBuffer(8) != 8)
				throw new EndOfStreamException();

			ulong value = BitConverter.ToUInt64(m_Buffer, 0);
			IncrementOffset(8);

			return value;
		}

		public float ReadSingle()
		{
			if (ReadBuffer(4) != 4)
				throw new EndOfStreamException();

			float value = BitConverter.ToSingle(m_Buffer, 0);
			IncrementOffset(4);

			return value;
		}

		public double ReadDouble()
		{
			if (ReadBuffer(8) != 8)
				throw new EndOfStreamException();

			double value = BitConverter.ToDouble(m_Buffer, 0);
			IncrementOffset(8);

			return value;
		}

		public Guid ReadGuid()
		{
			if (ReadBuffer(16) != 16)
				throw new EndOfStreamException();

			Guid value = new Guid(m_Buffer);
			IncrementOffset(16);

			return value;
		}

		public int Read(byte[] buffer, int startIndex, int length)
		{
			// Unlike the typed reads, a short or empty read is not an error; Offset advances by
			// the bytes actually read.
			int lengthRead = BaseStream.Read(buffer, startIndex, length);
			IncrementOffset(lengthRead);

			return lengthRead;
		}

		public byte ReadByte()
		{
			if (ReadBuffer(1) != 1)
				throw new EndOfStreamException();

			byte value = m_Buffer[0];
			IncrementOffset(1);

			return value;
		}
	}
}
