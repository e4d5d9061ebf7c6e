/*
 * Checks VirtualFileSystem over a game folder that holds real files plus Paks/a.pak and
 * Paks/a.patch, both of which package data/readme.txt. It covers how names are formed from the
 * folder path and which of a file's entries serves it, depending on PreferPackagedFiles. It also
 * covers how directories are derived, reading a compressed packaged file, and entry lookups by
 * name and by pattern.
 */
using System;
using System.IO;
using System.Linq;
using CitiesXL.Content.Files;
using Xunit;

namespace cxlUnpack.Tests
{
    public class VirtualFileSystemTests : IDisposable
    {
        private const string UiText = "#FIELD_ID HELLO\nHello\n";
        private readonly TestFolder m_Folder = new TestFolder();
        private readonly string m_Game;
        private readonly string m_Patch;

        public VirtualFileSystemTests()
        {
            m_Folder.Write("game/real.txt", "real");
            m_Folder.Write("game/data/readme.txt", "real readme");
            // a.pak stores the readme uncompressed and ui.en compressed, while a.patch stores a
            // compressed readme.
            m_Folder.Package("game/Paks/a.pak", ("data/localization/en/ui.en", UiText, true), ("data/readme.txt", "packaged readme", false));
            m_Patch = m_Folder.Package("game/Paks/a.patch", ("data/readme.txt", "patched readme", true));
            m_Game = m_Folder.PathOf("game");
        }

        public void Dispose()
        {
            m_Folder.Dispose();
        }

        [Fact]
        public void A_game_folder_with_a_trailing_separator_keeps_whole_names()
        {
            // The names must come out the same as they do without a trailing separator.
            VirtualFileSystem vfs = new VirtualFileSystem(m_Game + Path.DirectorySeparatorChar);

            Assert.True(vfs.Files.Contains("real.txt"));
            Assert.True(vfs.Files.Contains("Paks/a.pak"));
        }

        [Fact]
        public void PreferPackagedFiles_decides_which_entry_serves_a_file()
        {
            VirtualFileSystem vfs = new VirtualFileSystem(m_Game);
            // By default the real file serves data/readme.txt.
            Assert.Equal(m_Folder.PathOf("game/data/readme.txt"), vfs.Files["data/readme.txt"].QualifiedFullName);
            Assert.NotNull(vfs.RootDirectory);

            vfs.PreferPackagedFiles = true;

            // With packaged files preferred, a.patch serves the readme through lookup, through
            // Files and through the directory tree. It is one of three entries for that file: the
            // real file, a.pak and a.patch.
            Assert.Equal(m_Patch + "::data/readme.txt", vfs.GetEntry("data/readme.txt").QualifiedFullName);
            Assert.Equal(m_Patch + "::data/readme.txt", vfs.Files["data/readme.txt"].QualifiedFullName);
            Assert.Equal(3, vfs.Files["data/readme.txt"].Entries.Count);
            VirtualDirectory data = vfs.RootDirectory.Directories.Single(directory => directory.Name == "data");
            Assert.Equal(m_Patch + "::data/readme.txt", data.Files["data/readme.txt"].QualifiedFullName);
        }

        [Fact]
        public void GetDirectories_lists_the_immediate_children_also_of_folders_holding_only_folders()
        {
            VirtualFileSystem vfs = new VirtualFileSystem(m_Game);

            // Only immediate children are listed. data gives localization, not localization/en,
            // and localization, which holds only a folder, still gives en.
            Assert.Equal(new[] { "data/localization" }, vfs.GetDirectories("data").Select(directory => directory.FullName));
            Assert.Equal(new[] { "data/localization/en" }, vfs.GetDirectories("data/localization").Select(directory => directory.FullName));
            // The root folders are sorted so that the check does not depend on the order in which
            // they come back.
            Assert.Equal(new[] { "data", "Paks" }, vfs.GetDirectories("").Select(directory => directory.FullName).OrderBy(name => name));
            Assert.Equal("localization", vfs.RootDirectory.Directories.Single(directory => directory.Name == "data").Directories.Single().Name);
            // A file at the root has the root directory as its parent.
            Assert.True(vfs.GetParentDirectory("real.txt").IsRootDirectory);
        }

        [Fact]
        public void A_compressed_packaged_file_opens_and_saves_its_content()
        {
            VirtualFile file = new VirtualFileSystem(m_Game).Files["data/localization/en/ui.en"];

            // OpenRead gives the unpacked text of the compressed entry, and SaveTo writes the same
            // text.
            using (StreamReader reader = new StreamReader(file.OpenRead()))
                Assert.Equal(UiText, reader.ReadToEnd());
            file.SaveTo(m_Folder.PathOf("ui.en"));
            Assert.Equal(UiText, File.ReadAllText(m_Folder.PathOf("ui.en")));
        }

        [Fact]
        public void Entry_lookups_on_a_new_file_system_find_the_entries()
        {
            VirtualFileSystemEntry entry;

            // Each lookup runs on a fresh instance. A backslash in a name is read as a separator,
            // and the *.en pattern below data/ reaches files in nested folders.
            Assert.Equal("data/readme.txt", new VirtualFileSystem(m_Game).GetEntry("data\\readme.txt").FullName);
            Assert.True(new VirtualFileSystem(m_Game).TryGetEntry("real.txt", out entry));
            Assert.True(new VirtualFileSystem(m_Game).ContainsEntry("data/localization/en/ui.en"));
            Assert.Equal(new[] { "data/localization/en/ui.en" }, new VirtualFileSystem(m_Game).GetEntries("data/", "*.en").Select(e => e.FullName));
        }
    }
}
