/*
 * Presents one entry of a package archive as a virtual file system entry. Name, qualified name,
 * size and read stream all come from the wrapped package entry, which is fixed at construction and
 * cannot be null.
 */
using System;
using System.IO;

namespace CitiesXL.Content.Files
{
    using CitiesXL.Content.Packages;

    public class PackagedVirtualFileSystemEntry : VirtualFileSystemEntry
    {
        private PackageEntryInfo m_PackageEntry;

        public PackagedVirtualFileSystemEntry(PackageEntryInfo packageEntry)
        {
            if (packageEntry == null) throw new InvalidOperationException();
            m_PackageEntry = packageEntry;
        }

        public PackageEntryInfo GetEntry()
        {
            // Hands out the result of Copy rather than the stored entry, which this object keeps
            // reading from.
            return m_PackageEntry.Copy();
        }

        public override string FullName
        {
            get { return m_PackageEntry.FullName; }
        }

        public override string QualifiedFullName
        {
            get { return m_PackageEntry.QualifiedFullName; }
        }

        public override long Length
        {
            // Reports the unpacked size, not the stored length kept in the entry's Length.
            get { return m_PackageEntry.LengthUnpacked; }
        }

        public string PackageFileName
        {
            get { return m_PackageEntry.PackageFileName; }
        }

        public override Stream OpenRead()
        {
            return m_PackageEntry.OpenRead();
        }
    }
}
