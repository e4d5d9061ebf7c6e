/*
 * Reads the header and entry index of a package archive from a stream, with offsets counted from
 * where the stream stood when the reader was created, so a package can start mid-stream. Both are
 * loaded lazily: PackageInfo reads the header, Entries reads the index through it, and ReadHeader
 * drops any index read before. A version 3 index is RC4-decrypted and then parsed into
 * PackageEntryInfo records tagged with the stream name. Dispose closes the stream only when the
 * reader does not leave it open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace CitiesXL.Content.Packages
{
    using Lannevan.Cryptography;
    using System.Collections.ObjectModel;

    public class PackageReader : IDisposable
    {
        private string m_StreamName;
        private long m_BaseStreamPositionAtStart;
        private Stream m_BaseStream;
        private BinaryReader m_Reader;
        /// <summary>
        /// The file-name constructor passes false, so the reader owns that file stream; the stream
        /// constructors without the flag pass true.
        /// </summary>
        private bool m_LeaveOpen;
        private PackageInfo m_PackageInfo;
        private ReadOnlyCollection<PackageEntryInfo> m_Entries;
        private bool m_IsDisposed;

        public PackageReader(string fileName)
            : this(File.OpenRead(fileName), fileName, false)
        {

        }

        public PackageReader(Stream stream)
            : this(stream, null, true)
        {

        }

        public PackageReader(Stream stream, string streamName)
            : this(stream, streamName, true)
        {

        }

        public PackageReader(Stream stream, string streamName, bool leaveOpen)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            m_StreamName = streamName;
            m_BaseStream = stream;
            // Recorded so that header and index offsets count from here.
            m_BaseStreamPositionAtStart = m_BaseStream.Position;
            m_Reader = new BinaryReader(m_BaseStream);
            m_LeaveOpen = leaveOpen;
        }

        public string StreamName
        {
            get { return m_StreamName; }
            set
            {
                if (m_BaseStream != null) throw new InvalidOperationException("StreamName cannot be changed after first read access.");
                m_StreamName = value;
            }
        }

        public bool LeaveOpen
        {
            get { return m_LeaveOpen; }
            set
            {
                m_LeaveOpen = value;
            }
        }

        public PackageInfo PackageInfo
        {
            get
            {
                if (m_PackageInfo == null) ReadHeader();
                return m_PackageInfo;
            }
        }

        public void ReadHeader()
        {
            EnsureStream();

            // Rewinds so the header can be read again after other reads.
            if (m_BaseStream.Position != m_BaseStreamPositionAtStart)
            {
                m_BaseStream.Position = m_BaseStreamPositionAtStart;
            }

            PackageInfo info = new PackageInfo();
            info.FileName = this.StreamName;
            // The first three ints are the magic number, the version and the build.
            if (m_Reader.ReadInt32() != PackageUtility.MagicNumber) throw new InvalidDataException("Invalid or corrupt file format. Header unknwon.");
            info.Version = m_Reader.ReadInt32();
            info.VersionBuild = m_Reader.ReadInt32();

            // The index fields start 32 bytes into the header.
            m_BaseStream.Seek(m_BaseStreamPositionAtStart + 32, SeekOrigin.Begin);

            int value = m_Reader.ReadInt32();
            // The index offset may not exceed the bytes between the start position and the end of
            // the stream.
            if (value < 0 || value > m_BaseStream.Length - m_BaseStreamPositionAtStart) throw new InvalidDataException("Invalid or corrupt file format. Index offset out of range.");
            info.IndexOffset = value;
            value = m_Reader.ReadInt32();
            if (value < 0) throw new InvalidDataException("Invalid or corrupt file format. Entry count out of range.");
            info.EntryCount = value;

            value = m_Reader.ReadInt32();
            // The index is taken to run to the end of the stream: 1000 bytes after the start and
            // an index offset of 800 give an IndexLength of 200.
            info.IndexLength = (int)(m_BaseStream.Length - m_BaseStreamPositionAtStart) - info.IndexOffset;
            if (info.IndexLength < 0) throw new InvalidDataException("Invalid or corrupt file format. Index length out of range.");

            m_PackageInfo = info;
            m_Entries = null;
        }

        private void EnsureStream()
        {
            if (m_BaseStream == null)
            {
                m_BaseStream = File.OpenRead(this.StreamName);
            }
        }

        public ReadOnlyCollection<PackageEntryInfo> Entries
        {
            get
            {
                EnsureEntries();
                return m_Entries;
            }
        }

        private void EnsureEntries()
        {
            if (m_Entries == null)
                ReadEntryIndex();
        }

        public void ReadEntryIndex()
        {
            EnsureHeader();
            EnsureStream();

            m_BaseStream.Seek(m_BaseStreamPositionAtStart + this.PackageInfo.IndexOffset, SeekOrigin.Begin);

            int indexlength = this.PackageInfo.IndexLength;
            byte[] bytes = new byte[indexlength];

            if (m_Reader.Read(bytes, 0, indexlength) != indexlength)
                throw new EndOfStreamException();

            // A version 3 index is decrypted in place with RC4 and
            // PackageUtility.DefaultEncryptionKey before it is parsed.
            if (this.PackageInfo.Version == 3)
                RC4.ProcessBytes(bytes, PackageUtility.DefaultEncryptionKey);

            int entryCount = this.PackageInfo.EntryCount;
            // Each record has 40 fixed bytes (three ints, a 20-byte hash, then two more ints), so
            // a 200-byte index holds at most 5 entries.
            if (entryCount < 0 || entryCount > indexlength / 40)
                throw new InvalidDataException("Invalid or corrupt file format. Entry count out of range.");
            List<PackageEntryInfo> entries = new List<PackageEntryInfo>(entryCount);
            byte[] namebytes = new byte[260];
            // Counts consumed bytes so each name length can be checked against what remains.
            int indexbytesused = 0;

            BinaryReader rIndex = new BinaryReader(new MemoryStream(bytes));

            for (int i = 0; i < entryCount; i++)
            {
                PackageEntryInfo info = new PackageEntryInfo();
                entries.Add(info);
                info.PackageFileName = this.StreamName;
                // Ordinals are 1-based, in index order.
                info.Ordinal = i + 1;

                info.Length = rIndex.ReadInt32();
                indexbytesused += 4;

                info.LengthUnpacked = rIndex.ReadInt32();
                indexbytesused += 4;

                info.Offset = rIndex.ReadInt32();
                indexbytesused += 4;

                info.HashBytes = rIndex.ReadBytes(20);
                indexbytesused += 20;

                info.Options = (PackageEntryOptions)rIndex.ReadInt32();
                indexbytesused += 4;

                int namelength = rIndex.ReadInt32();
                indexbytesused += 4;

                // A name may not run past the end of the index.
                if (namelength < 0 || namelength > indexlength - indexbytesused)
                    throw new InvalidDataException("Invalid or corrupt file format. Name length out of range.");

                // The 260-byte name buffer is reused and grows only when a longer name appears.
                if (namebytes.Length < namelength)
                {
                    Array.Resize(ref namebytes, namelength);
                }

                if (rIndex.Read(namebytes, 0, namelength) != namelength) throw new EndOfStreamException();

                // The name ends at the first zero byte, or at namelength if there is none.
                info.FullName = GetStringTerminated(namebytes, 0, namelength);
                indexbytesused += namelength;
            }

            m_Entries = entries.AsReadOnly();
        }

        private void EnsureHeader()
        {
            if (this.PackageInfo == null) ReadHeader();
        }

        /// <summary>
        /// Decodes with Encoding.Default up to the first zero byte in the range; the bytes
        /// 'a','b',0,'x' with a length of 4 give "ab".
        /// </summary>
        private string GetStringTerminated(byte[] buffer, int offset, int maxLengthInBytes)
        {
            for (int i = offset; i < offset + maxLengthInBytes; i++)
            {
                if (buffer[i] == 0)
                {
                    return Encoding.Default.GetString(buffer, offset, i - offset);
                }
            }
            return Encoding.Default.GetString(buffer, offset, maxLengthInBytes);
        }

        public bool IsDisposed
        {
            get { return m_IsDisposed; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (IsDisposed) return;

            if (disposing)
            {
                // Dispose managed resources
                if (m_BaseStream != null && !m_LeaveOpen)
                {
                    m_BaseStream.Dispose();
                    // Cleared only when the stream was closed here; a stream left open stays
                    // referenced and untouched.
                    m_BaseStream = null;
                }
            }
               
            m_IsDisposed = true;
        }
    }
}
