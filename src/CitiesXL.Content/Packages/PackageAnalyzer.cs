/*
 * Checks a package file's fixed 48-byte header and its RC4-encrypted entry index. It tests each
 * field against expected ranges and compares SHA-1 hashes of the data area and of each stored
 * entry with the recorded ones. Run drives the whole pass, while WriteWarning and WriteError count
 * findings and write them to ReportOutput. IsValid is null after Reset; every error reported
 * through WriteError also sets it to false, and it becomes true at the end only if nothing set it
 * false. Callers set PackageFileName and the Enable flags, call Run, then read IsValid, the
 * counters and the report text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Lannevan.Cryptography;
using Lannevan.IO;

namespace CitiesXL.Content.Packages {
    /// <summary>
    /// Each Run resets and reuses the same instance fields, so the results of one Run are replaced
    /// by the next and one instance cannot analyse two packages at the same time.
    /// </summary>
    public class PackageAnalyzer {
        public string PackageFileName {
            get {
                return m_PackageFileName;
            }
            set {
                m_PackageFileName = value;
            }
        }
        private string m_PackageFileName;

        /// <summary>
        /// When false, nothing is written except an exception caught while hashing an entry. Every
        /// other WriteWarning and WriteError call is guarded by this flag, so WarningCount and
        /// ErrorCount stay zero apart from that case even when problems exist.
        /// </summary>
        public bool EnableReport {
            get {
                return m_EnableReport;
            }
            set {
                m_EnableReport = value;
            }
        }
        private bool m_EnableReport = true;

        /// <summary>
        /// Has effect only together with EnableReport; Run combines both into enableTraceAndReport
        /// before writing any "Reading ..." progress line.
        /// </summary>
        public bool EnableTrace {
            get {
                return m_EnableTrace;
            }
            set {
                m_EnableTrace = value;
            }
        }
        private bool m_EnableTrace;

        /// <summary>
        /// Stays null if Run throws partway, for example when BinaryReader hits end of stream on a
        /// truncated file, because only the explicit checks assign it.
        /// </summary>
        public bool? IsValid {
            get {
                return m_IsValid;
            }
            private set {
                m_IsValid = value;
            }
        }
        private bool? m_IsValid;

        public TextWriter ReportOutput {
            get {
                return m_ReportOutput;
            }
            set {
                m_ReportOutput = value;
            }
        }
        private TextWriter m_ReportOutput;

        public void Run() {
            // Both checks happen before Reset, so a Run that throws here leaves the previous
            // IsValid and counters untouched.
            if (String.IsNullOrEmpty(PackageFileName)) throw new InvalidOperationException("PackageFileName property is not set.");
            FileInfo packFile = new FileInfo(PackageFileName);
            if (!packFile.Exists) throw new FileNotFoundException("PackageFileName cannot be found.", PackageFileName);
            // The created StringWriter is stored back into the property, so callers can read the
            // text afterwards, and a later Run appends to the same writer instead of starting a
            // fresh report.
            if (ReportOutput == null) ReportOutput = new StringWriter();
            TextWriter report = ReportOutput;

            bool enableTraceAndReport = EnableTrace && EnableReport;

            Reset();

            // Disposing here closes the file on every early return as well as on normal
            // completion.
            using (Stream packStream = packFile.OpenRead()) {
                if (EnableReport) {
                    report.WriteLine("Cities XL Package Analysis Report");
                    report.WriteLine("DateTime (UTC): {0}", DateTime.UtcNow);
                    report.WriteLine("FileName: {0}", packFile.FullName);
                    report.WriteLine("Length: {0:N0}", packFile.Length);
                }

                // One SHA1 instance serves the header check and every entry check; sha1.Hash
                // always holds the result of the most recent ComputeHash call.
                SHA1Managed sha1 = new SHA1Managed();
                BinaryReader reader = new BinaryReader(packStream);
                Encoding encodingWindows1252 = Encoding.GetEncoding("Windows-1252");
                // This 0x8000-byte buffer holds only entry names, so it also sets the upper limit
                // for EntryNameLength (32768 bytes).
                byte[] buffer = new byte[0x8000];
                // Holds the header hash first, and is then overwritten by each entry's recorded
                // hash inside the loop.
                byte[] hash = new byte[20];

                if (enableTraceAndReport) report.WriteLine("Checking Header ...");
                // The magic number sits at offset 0. A file shorter than 4 bytes makes ReadInt32
                // throw EndOfStreamException out of Run, leaving IsValid null.
                Int32 headerValue = reader.ReadInt32();
                if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8}", "Header", headerValue);
                if (headerValue != PackageUtility.MagicNumber) {
                    // This failure is written as a plain report line rather than through
                    // WriteError, so IsValid becomes false while ErrorCount stays unchanged.
                    if (EnableReport) report.WriteLine("Invalid file header detected. Value: {0:X8}, Expected Value: {1:X8}", headerValue, PackageUtility.MagicNumber);
                    IsValid = false;
                    return;
                }

                if (enableTraceAndReport) report.WriteLine("Reading Major Version ...");
                // Each field's start position is saved before reading so that warnings can report
                // where the bad value lives; major, minor, build and revision are 16-bit values at
                // offsets 4, 6, 8 and 10.
                long offset = packStream.Position;
                Int16 value = reader.ReadInt16();
                if (EnableReport) report.WriteLine("- {0,-20}: {1}, 0x{1:X4}", "Major", value);
                // The version fields only ever produce warnings; none of them changes IsValid.
                if (value != PackageUtility.DefaultPackageVersion) {
                    if (EnableReport) WriteWarning("Unexpected value found for major version. Value: {0}, Expected Value: {1}, Offset: {2}", value, PackageUtility.DefaultPackageVersion, offset);
                } else if (value < 0) {
                    if (EnableReport) WriteWarning("Unexpected negative value found for major version. Value: {0}, Offset: {1}", value, offset);
                } else if (value > 100 && EnableReport) {
                    WriteWarning("Unexpected high value found for major version. Value: {0}, Offset: {1}", value, offset);
                }

                if (enableTraceAndReport) report.WriteLine("Reading Minor Version ...");
                offset = packStream.Position;
                value = reader.ReadInt16();
                if (EnableReport) report.WriteLine("- {0,-20}: {1}, 0x{1:X4}", "Minor", value);
                if (value != 0) {
                    if (EnableReport) WriteWarning("Unexpected value found for minor version. Value: {0}, Expected Value: {1}, Offset: {2}", value, 0, offset);
                } else if (value < 0) {
                    if (EnableReport) WriteWarning("Unexpected negative value found for minor version. Value: {0}, Offset: {1}", value, offset);
                } else if (value > 100 && EnableReport) {
                    WriteWarning("Unexpected high value found for minor version. Value: {0}, Offset: {1}", value, offset);
                }

                if (enableTraceAndReport) report.WriteLine("Reading Build Version ...");
                offset = packStream.Position;
                value = reader.ReadInt16();
                if (EnableReport) report.WriteLine("- {0,-20}: {1}, 0x{1:X4}", "Build", value);
                // Build and revision have no single expected value; anything from 0 to 10000
                // passes silently.
                if (value < 0) {
                    if (EnableReport) WriteWarning("Unexpected negative value found for build version. Value: {0}, Offset: {1}", value, offset);
                } else if (value > 10000 && EnableReport) {
                    WriteWarning("Unexpected high value found for build version. Value: {0}, Offset: {1}", value, offset);
                }

                if (enableTraceAndReport) report.WriteLine("Reading Revision ...");
                offset = packStream.Position;
                value = reader.ReadInt16();
                if (EnableReport) report.WriteLine("- {0,-20}: {1}, 0x{1:X4}", "Revision", value);
                if (value < 0) {
                    if (EnableReport) WriteWarning("Unexpected negative value found for revision. Value: {0}, Offset: {1}", value, offset);
                } else if (value > 10000 && EnableReport) {
                    WriteWarning("Unexpected high value found for revision. Value: {0}, Offset: {1}", value, offset);
                }

                if (enableTraceAndReport) report.WriteLine("Reading Hash ...");
                offset = packStream.Position;
                // The recorded hash occupies offsets 12 to 31 (20 bytes, the SHA-1 length); a
                // short read ends the analysis as invalid.
                if (reader.Read(hash, 0, 20) != 20) {
                    if (EnableReport) WriteError("Unexpected and of file.");
                    IsValid = false;
                    return;
                }
                if (EnableReport) report.WriteLine("- {0,-20}: {1}", "Hash", ByteUtility.ToString(hash));

                if (enableTraceAndReport) report.WriteLine("Checking Hash ...");
                // The hash covers everything from offset 48 to end of file, which includes the
                // entry data and the index itself. A mismatch is only a warning.
                packStream.Position = 48;
                sha1.ComputeHash(packStream);
                if (EnableReport) report.WriteLine("- {0,-20}: {1}", "Calculated Hash", ByteUtility.ToString(sha1.Hash));
                if (!ByteUtility.Equals(sha1.Hash, hash) && EnableReport) WriteWarning("Calculated hash and expected hash are not equal.");
                // Rewinds to offset 32, where the header continues after the 20-byte hash (12 + 20
                // = 32), because ComputeHash left the stream at end of file.
                packStream.Position = 32;

                if (enableTraceAndReport) report.WriteLine("Reading Index Offset ...");
                offset = packStream.Position;
                // IndexOffset at offset 32 must lie between 0 and the file length; it is kept in
                // indexOffset for reading the index later.
                headerValue = reader.ReadInt32();
                Int32 indexOffset = headerValue;
                if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", "IndexOffset", headerValue);
                if (headerValue < 0) {
                    if (EnableReport) WriteError("IndexOffset is negative. Value: {0:X8} {0}, Offset: {1}", headerValue, offset);
                    IsValid = false;
                    return;
                } else if (headerValue > packStream.Length) {
                    if (EnableReport) WriteError("IndexOffset is behind end of file. Value: {0:X8} {0}, LengthOfFile: {2}, Offset: {1}", headerValue, offset, packStream.Length);
                    IsValid = false;
                    return;
                }

                string fieldName = "EntryCount";
                if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                offset = packStream.Position;
                // EntryCount at offset 36 is bounded only by the file length, which is a loose
                // sanity limit rather than an exact one.
                headerValue = reader.ReadInt32();
                Int32 entryCount = headerValue;
                if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                if (headerValue < 0) {
                    if (EnableReport) WriteError("{0} is negative. Value: {2:X8} {2}, Offset: {1}", fieldName, offset, headerValue);
                    IsValid = false;
                    return;
                } else if (headerValue > packStream.Length) {
                    if (EnableReport) WriteError("{0} is invalid. Offset + Length is behind end of file. Value: {2:X8} {2}, Offset: {1}", fieldName, offset, headerValue);
                    IsValid = false;
                    return;
                }

                fieldName = "IndexLength";
                if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                offset = packStream.Position;
                // IndexLength at offset 40; zero is the expected value and means the index runs to
                // end of file, while a nonzero value is only noted as information.
                headerValue = reader.ReadInt32();
                Int32 indexLength = headerValue;
                if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                if (headerValue < 0) {
                    if (EnableReport) WriteError("{0} is negative. Value: {2:X8} {2}, Offset: {1}", fieldName, offset, headerValue);
                    IsValid = false;
                    return;
                } else if (headerValue != 0 && EnableReport) {
                    report.WriteLine("Info: {0} contains non-zero value. Value: {2:X8} {2}, Offset: {1}", fieldName, offset, headerValue);
                }

                fieldName = "Unknown Int32";
                if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                offset = packStream.Position;
                // The value at offset 44 is read only for checking; nonzero values give a warning,
                // negative ones an error.
                headerValue = reader.ReadInt32();
                if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                if (headerValue < 0) {
                    if (EnableReport) WriteError("{0} is negative. Value: {2:X8} {2}, Offset: {1}", fieldName, offset, headerValue);
                    IsValid = false;
                    return;
                } else if (headerValue != 0 && EnableReport) {
                    WriteWarning("{0} is unexpected. Value: {2:X8} {2}, Expected Value: {3}, Offset: {1}", fieldName, offset, headerValue, 0);
                }

                // Example: with a 100000-byte file, IndexOffset 90000 and IndexLength 0,
                // indexLength becomes 10000, and maximumEntryLength is 100000 - 48 - 10000 =
                // 89952.
                if (indexLength == 0) indexLength = (int)packStream.Length - indexOffset;
                long maximumEntryLength = packStream.Length - 48 - indexLength;

                if (enableTraceAndReport) report.WriteLine("Reading Index ...");
                // The whole index is read into memory and decrypted in place with the default key.
                // All later entry fields are then parsed from this MemoryStream, so their
                // positions are relative to indexOffset.
                packStream.Position = indexOffset;
                byte[] indexData = new byte[indexLength];
                packStream.Read(indexData, 0, indexLength);
                if (enableTraceAndReport) report.WriteLine("Decrypting ...");
                RC4.ProcessBytes(indexData, PackageUtility.DefaultEncryptionKey);
                MemoryStream indexStream = new MemoryStream(indexData);
                BinaryReader indexReader = new BinaryReader(indexStream);
                // Each record is 40 bytes of fixed fields (three Int32 values, a 20-byte hash,
                // flags and name length) followed by the name. With a name length of 12, the next
                // record starts 52 bytes later. Reading past the decrypted index throws
                // EndOfStreamException out of Run.
                for (int entryIndex = 0; entryIndex < entryCount; entryIndex++) {
                    if (enableTraceAndReport) report.WriteLine("Reading Entry {0} of {1} ...", entryIndex + 1, entryCount);

                    fieldName = "EntryLength";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    long indexPosition = indexStream.Position;
                    // Converts the index-relative position into a file offset for messages; for
                    // example, IndexOffset 90000 plus index position 52 gives 90052, reported
                    // together with OffsetIndex 52.
                    offset = indexOffset + indexStream.Position;
                    headerValue = indexReader.ReadInt32();
                    Int32 entryLength = headerValue;
                    if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                    // A negative length stops the analysis, but a length above maximumEntryLength
                    // only marks the package invalid, and the loop continues so later entries are
                    // still reported.
                    if (headerValue < 0) {
                        if (EnableReport) WriteError("{0} is negative. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                        return;
                    } else if (headerValue > maximumEntryLength) {
                        if (EnableReport) WriteError("{0} has impossible high value. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                    }

                    fieldName = "EntryLengthUnpacked";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    indexPosition = indexStream.Position;
                    offset = indexOffset + indexStream.Position;
                    headerValue = indexReader.ReadInt32();
                    if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                    // The unpacked length is checked only for sign; nothing compares it with the
                    // packed length.
                    if (headerValue < 0) {
                        if (EnableReport) WriteError("{0} is negative. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                        return;
                    }

                    fieldName = "EntryOffset";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    indexPosition = indexStream.Position;
                    offset = indexOffset + indexStream.Position;
                    headerValue = indexReader.ReadInt32();
                    Int32 entryOffset = headerValue;
                    if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                    // Offsets are classified as negative (error), zero (info), 1 to 47 and so
                    // inside the header (error), at or past the end of the index (warning), or
                    // inside the index bytes (warning).
                    if (headerValue < 0) {
                        if (EnableReport) WriteError("{0} is negative. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                    } else if (headerValue == 0) {
                        if (EnableReport) report.WriteLine("Info: {0} is zero. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                    } else if (headerValue < 48) {
                        if (EnableReport) WriteError("{0} has an impossible value outside data range. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                    } else if (headerValue >= indexOffset + indexLength) {
                        if (EnableReport) WriteWarning("{0} has a value behind index. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                    } else if (headerValue >= indexOffset && EnableReport) {
                        WriteWarning("{0} has a value within index data. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                    }

                    fieldName = "Entry Hash";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    indexPosition = indexStream.Position;
                    offset = indexOffset + indexStream.Position;
                    // Overwrites the shared hash buffer with this entry's recorded hash, which is
                    // later compared with the hash computed from the entry data.
                    if (indexReader.Read(hash, 0, 20) != 20) {
                        if (EnableReport) WriteError("Unexpected and of file.");
                        IsValid = false;
                        return;
                    }
                    if (EnableReport) report.WriteLine("- {0,-20}: {1}", fieldName, ByteUtility.ToString(hash));

                    fieldName = "EntryFlags";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    indexPosition = indexStream.Position;
                    offset = indexOffset + indexStream.Position;
                    headerValue = indexReader.ReadInt32();
                    PackageEntryOptions options = (PackageEntryOptions)headerValue;
                    if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                    // Any bit other than UnknownOption_0x1 and Compressed produces a warning but
                    // is otherwise ignored.
                    if ((options & ~(PackageEntryOptions.UnknownOption_0x1 | PackageEntryOptions.Compressed)) != 0 && EnableReport) WriteWarning("{0} contains unknown options. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                    // An offset of zero is expected to come with UnknownOption_0x1 set; the
                    // mismatch only warns, and such an entry is skipped by the hash check below
                    // either way.
                    if (entryOffset == 0 && (options & PackageEntryOptions.UnknownOption_0x1) == 0 && EnableReport) WriteWarning("Unexpected combination of values detected. EntryOffset is set to zero but Option 0x01 is not set.");

                    fieldName = "EntryNameLength";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    indexPosition = indexStream.Position;
                    offset = indexOffset + indexStream.Position;
                    headerValue = indexReader.ReadInt32();
                    Int32 entryNameLength = headerValue;
                    if (EnableReport) report.WriteLine("- {0,-20}: 0x{1:X8} = {1}", fieldName, headerValue);
                    if (headerValue < 0) {
                        if (EnableReport) WriteError("{0} is negative. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                        return;
                    } else if (headerValue == 0 || headerValue > buffer.Length) {
                        if (EnableReport) WriteError("{0} is out of range. Value: {3:X8} {3}, Offset: {1}, OffsetIndex: {2}", fieldName, offset, indexPosition, headerValue);
                        IsValid = false;
                        return;
                    }

                    fieldName = "EntryName";
                    if (enableTraceAndReport) report.WriteLine("Reading {0} ...", fieldName);
                    indexPosition = indexStream.Position;
                    offset = indexOffset + indexStream.Position;
                    // The stored name carries one trailing byte that is left out of the decoded
                    // string; for example, a name length of 9 yields an 8-character Windows-1252
                    // name.
                    indexReader.Read(buffer, 0, entryNameLength);
                    string entryName = encodingWindows1252.GetString(buffer, 0, entryNameLength - 1);
                    if (EnableReport) report.WriteLine("- {0,-20}: {1}", fieldName, entryName);

                    // Only entries with data in this file (nonzero offset) and UnknownOption_0x1
                    // clear get their content hashed.
                    if (entryOffset != 0 && (options & PackageEntryOptions.UnknownOption_0x1) == 0) {
                        if (enableTraceAndReport) report.WriteLine("Checking Entry Hash ...");
                        packStream.Position = entryOffset;
                        try {
                            if ((options & PackageEntryOptions.Compressed) != 0) {
                                // DeflateStream decodes raw deflate data, so the two leading bytes
                                // are stepped over first; the hash is taken over the decompressed
                                // bytes.
                                packStream.Position += 2;
                                using (PartialStream partialStream = new PartialStream(packStream, entryLength)) {
                                    using (DeflateStream deflateStream = new DeflateStream(partialStream, CompressionMode.Decompress)) {
                                        sha1.ComputeHash(deflateStream);
                                    }
                                }
                            } else {
                                using (PartialStream partialStream = new PartialStream(packStream, entryLength)) {
                                    sha1.ComputeHash(partialStream);
                                }
                            }
                            if (EnableReport) report.WriteLine("- {0,-20}: {1}", "Calculated Hash", ByteUtility.ToString(sha1.Hash));
                            if (!ByteUtility.Equals(sha1.Hash, hash) && EnableReport) {
                                WriteWarning("Calculated hash and expected hash are not equal.");
                            }
                        } catch (Exception ex) {
                            WriteError(ex, "Could not check hash and/or deflate date. Details: " + ex.Message);
                            IsValid = false;
                        }
                    }
                } // for (entryIndex)

                // Reaching this point with IsValid still null means no check set it false, so the
                // package counts as valid.
                if (IsValid == null) IsValid = true;
                if (IsValid.Value) {
                    if (EnableReport) report.WriteLine("Package is considered valid.");
                } else if (IsValid.Value == false && EnableReport) {
                    report.WriteLine("Package is considered invalid.");
                }

                // This summary, like the verdict above, is written only when the loop finishes;
                // the early returns skip both.
                if (EnableReport) report.WriteLine("Analysis completed. Errors = {0}, Warnings = {1}", ErrorCount, WarningCount);
            } // using (packStream)
        }

        /// <summary>
        /// Clears the per-run results; Run calls it after its argument checks and before reading
        /// anything.
        /// </summary>
        private void Reset() {
            IsValid = null;
            WarningCount = 0;
            ErrorCount = 0;
        }

        /// <summary>
        /// The warning and error writers increment their counter and write straight to ReportOutput
        /// without checking EnableReport, so callers do the guarding.
        /// </summary>
        private void WriteWarning(string format, params object[] args) {
            WriteWarning(String.Format(format, args));
        }

        private void WriteWarning(string message) {
            WarningCount++;
            ReportOutput.WriteLine("Warning: " + message);
        }

        private void WriteError(string format, params object[] args) {
            WriteError(String.Format(format, args));
        }

        private void WriteError(string message) {
            ErrorCount++;
            ReportOutput.WriteLine("Error: " + message);
        }

        private void WriteError(Exception exception) {
            WriteError(exception, exception.Message);
        }

        private void WriteError(Exception exception, string format, params object[] args) {
            WriteError(exception, String.Format(format, args));
        }

        /// <summary>
        /// Writes the message like the other overloads, and when EnableExceptionDetails is set also
        /// writes exception.ToString(), which includes the stack trace.
        /// </summary>
        private void WriteError(Exception exception, string message) {
            ErrorCount++;
            ReportOutput.WriteLine("Error: " + message);
            if (EnableExceptionDetails) ReportOutput.WriteLine(exception.ToString());
        }

        public bool EnableExceptionDetails {
            get {
                return m_EnableExceptionDetails;
            }
            set {
                m_EnableExceptionDetails = value;
            }
        }
        private bool m_EnableExceptionDetails;

        /// <summary>
        /// HasWarnings and HasErrors are derived from the counters, so they reset together with
        /// them in Reset.
        /// </summary>
        public bool HasWarnings {
            get {
                return m_WarningCount > 0;
            }
        }

        public int WarningCount {
            get {
                return m_WarningCount;
            }
            private set {
                m_WarningCount = value;
            }
        }
        private int m_WarningCount;

        public bool HasErrors {
            get {
                return m_ErrorCount > 0;
            }
        }

        public int ErrorCount {
            get {
                return m_ErrorCount;
            }
            private set {
                m_ErrorCount = value;
            }
        }
        private int m_ErrorCount;
    }
}
