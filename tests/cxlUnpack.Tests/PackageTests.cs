/*
 * Checks saving, editing and reading of packages through Package, PackageEntry and PackageUtility,
 * using a package with a compressed ui.en entry followed by an uncompressed readme entry. The
 * tests change entries, save, and then read the file back with PackageUtility.GetPackageEntries to
 * see what was stored. Others cover packages nested inside an entry, extraction of one entry named
 * as package::entry, and refusal both of entry names that climb out of the output folder and of
 * files that are not packages.
 */
using System;
using System.IO;
using System.Linq;
using CitiesXL.Content.Packages;
using Xunit;

namespace cxlUnpack.Tests
{
    public class PackageTests : IDisposable
    {
        private readonly TestFolder m_Folder = new TestFolder();
        private readonly string m_PackageFileName;

        public PackageTests()
        {
            m_PackageFileName = m_Folder.Package("a.pak",
                ("data/localization/en/ui.en", "#FIELD_ID HELLO\nHello\n", true),
                ("data/readme.txt", "plain readme text", false));
        }

        public void Dispose()
        {
            m_Folder.Dispose();
        }

        /// <summary>
        /// Extracts to the same file each time, so each call overwrites the previous result.
        /// </summary>
        private string Extract(PackageEntry entry)
        {
            string fileName = m_Folder.PathOf("extracted.txt");
            entry.Extract(fileName);
            return File.ReadAllText(fileName);
        }

        /// <summary>
        /// OpenRead yields the unpacked content, so compressed and stored entries read alike.
        /// </summary>
        private static string Read(PackageEntryInfo entry)
        {
            using (StreamReader reader = new StreamReader(entry.OpenRead()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void SaveAs_points_the_saved_entries_at_the_new_file()
        {
            // Entry 1 is the readme. It is pointed at a new file, and a new entry with its own
            // name is added at the end.
            Package package = Package.FromFile(m_PackageFileName);
            package.Entries[1].SetFile(m_Folder.Write("patched.txt", "patched readme"));
            PackageEntry added = new PackageEntry();
            added.SetFile(m_Folder.Write("new.txt", "new file"), "data/new.txt");
            package.Entries.Add(added);

            package.SaveAs(m_Folder.PathOf("b.pak"));

            // After SaveAs the entries point at b.pak, and extraction still gives the patched and
            // the new texts.
            Assert.Equal("patched readme", Extract(package.Entries[1]));
            Assert.Equal("new file", Extract(added));

            package.Save();

            // A further Save after SaveAs must leave b.pak with all three entries in order and the
            // added entry still extractable.
            Assert.Equal(new[] { "#FIELD_ID HELLO\nHello\n", "patched readme", "new file" },
                PackageUtility.GetPackageEntries(m_Folder.PathOf("b.pak")).Select(Read));
            Assert.Equal("new file", Extract(added));
        }

        [Fact]
        public void A_deleted_entry_is_left_out_of_the_saved_package_and_of_Entries()
        {
            Package package = Package.FromFile(m_PackageFileName);
            package.Entries[0].State = ItemState.Deleted;

            package.Save();

            // Save drops the deleted ui.en entry both from the file and from the in-memory list,
            // leaving only the readme.
            Assert.Equal("data/readme.txt", package.Entries.Single().Name);
            Assert.Equal("data/readme.txt", PackageUtility.GetPackageEntries(m_PackageFileName).Single().FullName);
        }

        [Fact]
        public void Switching_IsCompressed_rewrites_the_data_which_reads_back_the_same()
        {
            Package package = Package.FromFile(m_PackageFileName);
            package.Entries[0].IsCompressed = false;
            package.Entries[1].IsCompressed = true;

            package.Save();

            var entries = PackageUtility.GetPackageEntries(m_PackageFileName);
            Assert.False(entries[0].IsCompressed);
            // An uncompressed entry stores exactly as many bytes as it unpacks to.
            Assert.Equal(entries[0].LengthUnpacked, entries[0].Length);
            Assert.True(entries[1].IsCompressed);
            Assert.Equal(new[] { "#FIELD_ID HELLO\nHello\n", "plain readme text" }, entries.Select(Read));
        }

        [Fact]
        public void An_entry_of_a_package_inside_a_package_is_listed_and_extracts_its_own_bytes()
        {
            // The outer package holds first.txt and then the whole a.pak file as the entry
            // inner.pak, so that entry has index 1.
            string outerFileName = m_Folder.Package("outer.pak", ("first.txt", "first", true));
            Package outer = Package.FromFile(outerFileName);
            PackageEntry inner = new PackageEntry();
            inner.SetFile(m_PackageFileName, "inner.pak");
            outer.Entries.Add(inner);
            outer.Save();
            PackageEntryInfo container = PackageUtility.GetPackageEntries(outerFileName)[1];

            var entries = PackageUtility.GetPackageEntries(container);

            Assert.Equal(new[] { "data/localization/en/ui.en", "data/readme.txt" }, entries.Select(entry => entry.FullName));
            // Nested entries keep a reference to the very entry they were read from.
            Assert.Same(container, entries[1].ContainerEntry);
            entries[1].ExtractToFile(m_Folder.PathOf("readme.txt"));
            Assert.Equal("plain readme text", File.ReadAllText(m_Folder.PathOf("readme.txt")));
            Assert.Equal("plain readme text", Read(entries[1].Copy()));
            // The raw stream equals the text here because the readme entry is stored uncompressed.
            using (StreamReader reader = new StreamReader(entries[1].OpenReadRaw()))
                Assert.Equal("plain readme text", reader.ReadToEnd());
        }

        [Fact]
        public void ExtractToDirectory_writes_one_entry_below_the_folder()
        {
            PackageUtility.ExtractToDirectory(m_PackageFileName + "::data/readme.txt", m_Folder.PathOf("out"));

            // Only the named entry is written, at its entry path below the out folder.
            Assert.Equal(new[] { m_Folder.PathOf("out/data/readme.txt") }, Directory.GetFiles(m_Folder.PathOf("out"), "*", SearchOption.AllDirectories));
            Assert.Equal("plain readme text", File.ReadAllText(m_Folder.PathOf("out/data/readme.txt")));
            Assert.Throws<ApplicationException>(() => PackageUtility.ExtractToDirectory(m_PackageFileName + "::data/missing.txt", m_Folder.PathOf("out")));
        }

        [Fact]
        public void Entry_names_leading_outside_and_files_that_are_no_package_are_refused()
        {
            // Extracting "../x" below out would land at Root/x, which must not be created.
            string packageFileName = m_Folder.Package("evil.pak", ("../x", "outside", true));

            Assert.Throws<InvalidDataException>(() => PackageUtility.ExtractPackage(packageFileName, m_Folder.PathOf("out")));
            Assert.Throws<InvalidDataException>(() => PackageUtility.ExtractToDirectory(packageFileName + "::../x", m_Folder.PathOf("out")));
            Assert.False(File.Exists(m_Folder.PathOf("x")));

            Assert.Throws<InvalidDataException>(() => new PackageReader(m_Folder.Write("no.pak", "not a package at all, just text")).ReadHeader());
        }
    }
}
