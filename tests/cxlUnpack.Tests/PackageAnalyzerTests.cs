/*
 * Checks PackageAnalyzer against a two-entry package that each test builds afresh. A one-byte
 * change in the data is only a warning and keeps the package valid, a corrupted entry offset in
 * the encrypted index is an error, and text that is not a package fails. Each test edits its own
 * copy of the package bytes, writes it back over the package file and runs the analyzer on that
 * file.
 */
using System;
using System.IO;
using CitiesXL.Content.Packages;
using Lannevan.Cryptography;
using Xunit;

namespace cxlUnpack.Tests
{
    public class PackageAnalyzerTests : IDisposable
    {
        private readonly TestFolder m_Folder = new TestFolder();
        private readonly string m_PackageFileName;
        private readonly byte[] m_Bytes;

        public PackageAnalyzerTests()
        {
            m_PackageFileName = m_Folder.Package("a.pak", ("data/readme.txt", "plain readme text", false), ("data/ui.en", "#FIELD_ID HELLO\nHello\n", true));
            m_Bytes = File.ReadAllBytes(m_PackageFileName);
        }

        public void Dispose()
        {
            m_Folder.Dispose();
        }

        private PackageAnalyzer Analyze(byte[] bytes)
        {
            File.WriteAllBytes(m_PackageFileName, bytes);
            PackageAnalyzer analyzer = new PackageAnalyzer();
            analyzer.PackageFileName = m_PackageFileName;
            analyzer.Run();
            return analyzer;
        }

        [Fact]
        public void A_changed_data_byte_is_counted_as_a_hash_warning()
        {
            // Inverts every bit of byte 48, inside the data the entries point to, so the
            // calculated hash no longer matches the stored one.
            m_Bytes[48] ^= 0xFF;

            PackageAnalyzer analyzer = Analyze(m_Bytes);

            Assert.True(analyzer.IsValid);
            Assert.Equal(2, analyzer.WarningCount);
            Assert.Contains("Warning: Calculated hash and expected hash are not equal.", analyzer.ReportOutput.ToString());
            Assert.EndsWith("Analysis completed. Errors = 0, Warnings = 2" + Environment.NewLine, analyzer.ReportOutput.ToString());
        }

        [Fact]
        public void An_entry_offset_below_48_is_counted_as_an_error()
        {
            // The Int32 at byte 32 gives where the index starts, and the test takes the index to
            // run to the end of the file.
            int indexOffset = BitConverter.ToInt32(m_Bytes, 32);
            byte[] index = new byte[m_Bytes.Length - indexOffset];
            Array.Copy(m_Bytes, indexOffset, index, 0, index.Length);
            // The index is RC4-encrypted with the default key. Because RC4 is symmetric, one pass
            // decrypts it; byte 8 is then set to 40, and a second pass encrypts it again before it
            // is copied back.
            RC4.ProcessBytes(index, PackageUtility.DefaultEncryptionKey);
            index[8] = 40;
            RC4.ProcessBytes(index, PackageUtility.DefaultEncryptionKey);
            Array.Copy(index, 0, m_Bytes, indexOffset, index.Length);

            PackageAnalyzer analyzer = Analyze(m_Bytes);

            Assert.False(analyzer.IsValid);
            Assert.Equal(1, analyzer.ErrorCount);
            Assert.Equal(2, analyzer.WarningCount);
            Assert.Contains("Error: EntryOffset has an impossible value outside data range.", analyzer.ReportOutput.ToString());
            Assert.EndsWith("Analysis completed. Errors = 1, Warnings = 2" + Environment.NewLine, analyzer.ReportOutput.ToString());
        }

        [Fact]
        public void A_file_that_is_no_package_is_invalid()
        {
            Assert.False(Analyze(System.Text.Encoding.ASCII.GetBytes("not a package at all, just text")).IsValid);
        }
    }
}
