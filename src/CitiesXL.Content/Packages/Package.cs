/*
 * Reads, edits and writes a package archive: a header, then the entry data blocks, then an
 * RC4-encrypted index of entry records. Package keeps two PackageInfo records and a state, so
 * edits are copy-on-write. FromFile loads the original as Unchanged, each setter calls BeginChange
 * before it writes, and CommitChanges or CancelChanges then adopt or drop the working copy. SaveAs
 * writes everything to a temp file, patches the header and hash, and replaces the target. It then
 * commits the package and each surviving entry, so they describe the file just written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Ionic.Zlib;
using Lannevan.Cryptography;
using Lannevan.IO;

namespace CitiesXL.Content.Packages
{
    public class Package
    {
        private PackageInfo m_Data;
        private PackageInfo m_DataOriginal;
        private ItemState m_State;

        #region FromFile
        /// <summary>
        /// Entries are wrapped while the reader is open. The package starts Unchanged with m_Data
        /// null, so reads go to the loaded original until BeginChange copies it.
        /// </summary>
        public static Package FromFile(string fileName)
        {
            Package package = new Package();

            using (PackageReader reader = new PackageReader(fileName))
            {
                package.m_State = ItemState.Unchanged;

                package.m_DataOriginal = reader.PackageInfo;

                foreach (PackageEntryInfo entry in reader.Entries)
                {
                    package.m_Entries.Add(new PackageEntry(entry));
                }
            }

            return package;
        }
        #endregion

        /// <summary>
        /// A new package has only working data, so DataCurrent returns m_Data. BeginChange does
        /// nothing here because it only acts on Unchanged.
        /// </summary>
        public Package()
        {
            m_Data = new PackageInfo();
            PackageUtility.SetDefaultVersions(m_Data);
            m_State = ItemState.New;
        }

        private PackageEntryCollection m_Entries = new PackageEntryCollection();

        #region Data
        /// <summary>
        /// Unchanged packages read the original record; every other state reads the working copy.
        /// </summary>
        public PackageInfo DataCurrent
        {
            get
            {
                if (State == ItemState.Unchanged)
                    return m_DataOriginal;
                else
                    return m_Data;
            }
        }
        public PackageInfo DataNew
        {
            get { return m_Data; }
        }
        public PackageInfo DataOriginal
        {
            get { return m_DataOriginal; }
            set { m_DataOriginal = value; }
        }
        #endregion
        #region State
        public ItemState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public bool IsNew
        {
            get { return State == ItemState.New; }
        }

        /// <summary>
        /// The first edit of an Unchanged package clones the original, so the loaded data stays
        /// intact until CommitChanges. In any other state this does nothing.
        /// </summary>
        public void BeginChange()
        {
            if (State == ItemState.Unchanged)
            {
                m_Data = m_DataOriginal.Copy();
                State = ItemState.Changed;
            }
        }

        /// <summary>
        /// Drops the working copy of a Changed package; a New package is left as it is.
        /// </summary>
        public void CancelChanges()
        {
            if (State == ItemState.Changed)
            {
                m_Data = null;
                State = ItemState.Unchanged;
            }
        }

        /// <summary>
        /// Changed or New data becomes the original, and Deleted turns into Detached. Unchanged and
        /// Detached are left alone.
        /// </summary>
        public void CommitChanges()
        {
            if ((State == ItemState.Changed) || (State == ItemState.New))
            {
                m_DataOriginal = m_Data;
                State = ItemState.Unchanged;
            }
            else if (State == ItemState.Deleted)
            {
                State = ItemState.Detached;
            }
        }
        #endregion

        public int Version
        {
            get { return DataCurrent.Version; }
            set
            {
                // Each setter compares first, so writing an equal value leaves an Unchanged
                // package Unchanged. BeginChange must run before the write so that DataCurrent
                // points at the copy and not at the original.
                if (value != DataCurrent.Version)
                {
                    BeginChange();
                    DataCurrent.Version = value;
                }
            }
        }

        public int VersionBuild
        {
            get { return DataCurrent.VersionBuild; }
            set
            {
                if (value != DataCurrent.VersionBuild)
                {
                    BeginChange();
                    DataCurrent.VersionBuild = value;
                }
            }
        }

        #region Index information
        public int IndexOffset
        {
            get { return DataCurrent.IndexOffset; }
            private set
            {
                if (value != DataCurrent.IndexOffset)
                {
                    BeginChange();
                    DataCurrent.IndexOffset = value;
                }
            }
        }

        public int IndexLength
        {
            get { return DataCurrent.IndexLength; }
            private set
            {
                if (value != DataCurrent.IndexLength)
                {
                    BeginChange();
                    DataCurrent.IndexLength = value;
                }
            }
        }
        #endregion

        #region File system information
        public string FileName
        {
            get { return DataCurrent.FileName; }
            set
            {
                // The comparison ignores case under the current culture, so renaming "Data.pak" to
                // "data.pak" counts as no change.
                if (!string.Equals(value, DataCurrent.FileName, StringComparison.CurrentCultureIgnoreCase))
                {
                    BeginChange();
                    DataCurrent.FileName = value;
                }
            }
        }
        #endregion

        public PackageEntryCollection Entries
        {
            get { return m_Entries; }
        }

        #region CompareByOffset
        /// <summary>
        /// New entries sort after all stored entries, and stored entries keep their file-offset
        /// order. SaveAs therefore writes old data in its old layout and appends new files at the
        /// end.
        /// </summary>
        private int CompareByOffset(PackageEntry left, PackageEntry right)
        {
            if (left.IsNew)
            {
                if (right.IsNew)
                    return 0;
                else
                    return 1;
            }
            else if (right.IsNew)
            {
                return -1;
            }
            else
            {
                return left.Offset.CompareTo(right.Offset);
            }
        }
        #endregion

        /// <summary>
        /// Follows the same pattern by ordinal: an ordinal of 0 sorts after every nonzero one, so
        /// ordinals 3, 0, 1 come out as 1, 3, 0.
        /// </summary>
        private int CompareByOrdinal(PackageEntry left, PackageEntry right)
        {
            if (left.Ordinal == 0)
            {
                if (right.Ordinal == 0)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else if (right.Ordinal == 0)
            {
                return -1;
            }

            return left.Ordinal.CompareTo(right.Ordinal);
        }

        #region Write / Save
        /// <summary>
        /// Writes back to the current FileName with no options.
        /// </summary>
        public void Save()
        {
            SaveAs(FileName);
        }

        public void SaveAs(string fileName)
        {
            SaveAs(fileName, PackageSaveOptions.None);
        }

        public void SaveAs(string fileName, PackageSaveOptions options)
        {
            // Only New, Unchanged and Changed entries are written; Deleted and Detached entries
            // drop out of the new file.
            List<PackageEntry> sortedEntries = new List<PackageEntry>(Entries.Count);
            {
                foreach (PackageEntry entry in Entries)
                {
                    switch (entry.State)
                    {
                        case ItemState.New:
                        case ItemState.Unchanged:
                        case ItemState.Changed:
                            sortedEntries.Add(entry);
                            break;
                    }
                }
                sortedEntries.Sort(CompareByOffset);
            }

            // One 4 MiB buffer (4,194,304 bytes) serves every stream copy and also holds each
            // encoded entry name while the index is built.
            const int BufferSize = 4096 * 1024;
            byte[] buffer = new byte[BufferSize];
            SHA1Managed sha1 = new SHA1Managed();

            int indexOffsetNew = -1;
            int indexLengthNew = -1;

            int count = sortedEntries.Count;

            // The package is built in fileName + ".tmp" and only moved over the target once it is
            // fully written, so a failure while writing leaves the existing file untouched.
            string fileNameTemp = fileName + ".tmp";
            FileStream fileStreamTemp = File.Create(fileNameTemp);
            {
                try
                {
                    BinaryWriter writer = new BinaryWriter(fileStreamTemp);

                    // Just write some dummy bytes
                    writer.Write(PackageUtility.MagicNumber);
                    // The code later rewrites offset 12 with the 20-byte hash, offset 32 with the
                    // index offset and offset 40 with the index length. This header must keep that
                    // layout and end at 48, where hashing starts.
                    writer.Write(Version);
                    writer.Write(VersionBuild);
                    byte[] hash = new byte[20];
                    writer.Write(hash, 0, 20);
                    writer.Write(0);
                    writer.Write(sortedEntries.Count);
                    writer.Write(0);
                    writer.Write(0);

                    int realEntryDataSize = 32;
                    for (int i = 0; i < sortedEntries.Count; i++)
                    {
                        PackageEntry entry = sortedEntries[i];

                        // Ordinals are assigned 1-based in write order. Offset is the temp file
                        // position before this entry's data, which makes it the entry's start in
                        // the new file.
                        entry.Ordinal = i + 1;
                        entry.Offset = (int)fileStreamTemp.Position;

                        if (entry.NewFileName != null)
                        {
                            // A new file has been added, so compute Hash, clear flags and so on ...
                            using (FileStream stream = File.OpenRead(entry.NewFileName))
                            {
                                // The hash is taken over the uncompressed source file. The stream
                                // is then rewound so the copy starts at byte 0.
                                sha1.ComputeHash(stream);
                                entry.Hash = (byte[])sha1.Hash.Clone();
                                stream.Position = 0;

                                if (entry.IsCompressed)
                                {
                                    WriteCompressed(fileStreamTemp, stream, buffer);

                                    entry.LengthUnpacked = (int)stream.Length;

                                    // Length is the compressed size, measured from the temp file
                                    // position. For example, a 10,000-byte file that compresses to
                                    // 3,200 bytes gets LengthUnpacked 10000 and Length 3200.
                                    entry.Length = (int)(fileStreamTemp.Position - entry.Offset);
                                }
                                else
                                {
                                    StreamUtility.PipeAll(stream, fileStreamTemp, buffer);

                                    // The file is stored as-is, so the packed and unpacked lengths
                                    // both equal the source size.
                                    int sizeNew = (int)stream.Length;
                                    entry.LengthUnpacked = sizeNew;
                                    entry.Length = sizeNew;
                                    realEntryDataSize += sizeNew;
                                }
                            }
                        }
                        else if (entry.State == ItemState.Changed && entry.DataOriginal.IsCompressed != entry.DataNew.IsCompressed)
                        {
                            // The entry's compression flag was toggled. Decoded data from the old
                            // file is either compressed afresh or written plain, and Length
                            // becomes the number of bytes just written.
                            if (entry.DataCurrent.IsCompressed)
                            {
                                using (Stream entryStream = entry.DataOriginal.OpenRead(false))
                                {
                                    WriteCompressed(fileStreamTemp, entryStream, buffer);
                                    entry.Length = (int)(fileStreamTemp.Position - entry.Offset);
                                }
                            }
                            else
                            {
                                using (Stream entryStream = entry.DataOriginal.OpenRead(false))
                                {
                                    StreamUtility.PipeAll(entryStream, fileStreamTemp, buffer);
                                }
                                entry.Length = (int)(fileStreamTemp.Position - entry.Offset);
                            }
                        }
                        else
                        {
                            // Just copy data without packing/unpacking
                            using (Stream entryStream = entry.DataOriginal.OpenReadRaw(false))
                            {
                                // A raw copy keeps the stored bytes exactly, compressed or not,
                                // and no length, hash or option field is touched here.
                                StreamUtility.PipeAll(entryStream, fileStreamTemp, buffer);
                            }
                        }
                    }

                    // Have to re-sort entries to be sure that NULL-Entries are
                    // at the end (and NOT at the beginning) of the entries-list.
                    sortedEntries.Sort(
                        delegate(PackageEntry left, PackageEntry right)
                            {
                                // When both entries have original data, they are ordered by
                                // DataOriginal.Ordinal; the null cases are decided by
                                // CompareUtility.CompareToNull.
                                int order = CompareUtility.CompareToNull(left.DataOriginal, right.DataOriginal, true);

                                if ((order == 0) && (left.DataOriginal != null))
                                {
                                    order = left.DataOriginal.Ordinal.CompareTo(right.DataOriginal.Ordinal);
                                }

                                return order;
                            });


                    // The index begins right after the last entry's data.
                    indexOffsetNew = (int)fileStreamTemp.Position;

                    using (MemoryStream indexStream = new MemoryStream())
                    {
                        Encoding iso88591 = Encoding.GetEncoding("ISO-8859-1");

                        BinaryWriter indexWriter = new BinaryWriter(indexStream);
                        // Each record holds the packed length, unpacked length, offset, raw hash
                        // bytes, options as an int, the name length plus one, then the name in
                        // ISO-8859-1 with a trailing zero. For "a.txt" that is 6, followed by the
                        // five name bytes and a 0.
                        foreach (PackageEntry entry in sortedEntries)
                        {
                            indexWriter.Write(entry.Length);
                            indexWriter.Write(entry.LengthUnpacked);
                            indexWriter.Write(entry.Offset);
                            indexWriter.Write(entry.Hash);
                            indexWriter.Write((int)entry.Options);
                            indexWriter.Write(entry.Name.Length + 1);

                            int name_size = iso88591.GetBytes(entry.Name, 0, entry.Name.Length, buffer, 0);
                            // Have to write 0-termination
                            buffer[name_size] = 0;
                            indexWriter.Write(buffer, 0, name_size + 1);
                        }

                        indexLengthNew = (int)indexStream.Length;

                        // Ignore file index length
                        indexLengthNew = 0;

                        byte[] indexData = indexStream.ToArray();

                        // RC4 starts a fresh keystream at the first index byte, so the block has
                        // to be decrypted as a whole from its start.
                        RC4.ProcessBytes(indexData, PackageUtility.DefaultEncryptionKey);

                        fileStreamTemp.Write(indexData, 0, indexData.Length);

                        // Update header data
                        fileStreamTemp.Position = 32;

                        // Patches the header in place through the same writer: the index offset
                        // goes at 32, the next four bytes are skipped, and the index length goes
                        // at 40.
                        writer.Write(indexOffsetNew);
                        fileStreamTemp.Seek(4, SeekOrigin.Current);
                        writer.Write(indexLengthNew);

                        // The package hash covers every byte from offset 48 to the end, meaning
                        // all entry data plus the encrypted index, and is then stored at offset
                        // 12.
                        fileStreamTemp.Position = 48;
                        hash = sha1.ComputeHash(fileStreamTemp);
                        fileStreamTemp.Position = 12;

                        fileStreamTemp.Write(hash, 0, 20);
                    }
                }
                catch
                {
                    // On any failure the temp file is closed and deleted before rethrowing.
                    // Setting the stream to null keeps the finally block from closing it a second
                    // time.
                    fileStreamTemp.Close();
                    fileStreamTemp = null;

                    if (File.Exists(fileNameTemp))
                        File.Delete(fileNameTemp);
                    throw;
                }
                finally
                {
                    if (fileStreamTemp != null)
                    {
                        fileStreamTemp.Close();
                    }
                }

                try
                {
                    // The target is deleted first because File.Move throws when the destination
                    // already exists.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    File.Move(fileNameTemp, fileName);
                }
                catch
                {
                    // The temp file is removed only when the target also exists. If the move fails
                    // after the old file was deleted, the temp copy is kept as the only complete
                    // package.
                    if (File.Exists(fileNameTemp) && File.Exists(fileName))
                        File.Delete(fileNameTemp);
                    throw;
                }
            }

            // With DoNotChangeFileName, the in-memory package and its entries go on describing the
            // file they were loaded from, and nothing below runs.
            if ((options & PackageSaveOptions.DoNotChangeFileName) != 0)
            {
                // Do not touch
            }
            else
            {
                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (int i = Entries.Count - 1; i >= 0; i--)
                {
                    // Detach all deleted entries
                    PackageEntry entry = Entries[i];

                    switch (entry.State)
                    {
                        case ItemState.Deleted:
                            entry.State = ItemState.Detached;
                            Entries.RemoveAt(i);
                            break;
                        case ItemState.Detached:
                            Entries.RemoveAt(i);
                            break;
                        default:
                            // Surviving entries commit their edits and point at the new file,
                            // whose offsets and lengths were set on them during the write.
                            entry.CommitChanges();
                            entry.DataCurrent.PackageFileName = fileName;
                            break;
                    }
                }

                // These setters go through BeginChange, so the package becomes Changed if any
                // value differs. EntryCount is written to DataCurrent after that, so it lands in
                // the record CommitChanges keeps.
                FileName = fileName;
                IndexLength = indexLengthNew;
                IndexOffset = indexOffsetNew;
                // count is the number of entries actually written to the file.
                DataCurrent.EntryCount = count;

                CommitChanges();
            }
        }

        /// <summary>
        /// The ZlibStream is opened with leaveOpen true. Disposing it flushes the compressed tail
        /// without closing the temp file, so the caller can still read the file position.
        /// </summary>
        private static void WriteCompressed(Stream outputStream, Stream inputStream, byte[] buffer)
        {
            using (ZlibStream zlibStream = new ZlibStream(outputStream, CompressionMode.Compress, true))
            {
                StreamUtility.PipeAll(inputStream, zlibStream, buffer);
            }
        }
        #endregion

    }
}
