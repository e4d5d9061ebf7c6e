/*
 * Runs the command-line Program end to end on a temporary folder that holds a ui.en text file and
 * a readme, capturing what it prints and its exit code. Most tests first pack the source folder
 * with the pack command. They then run list, unpack, extract, analyze, files, text or install and
 * check the printed lines or the written files. Console redirection and the registry environment
 * variable apply to the whole process, which is why the class sits in the Process collection.
 */
using System;
using System.IO;
using System.Linq;
using CitiesXL.Content.Packages;
using Microsoft.Win32;
using Xunit;

namespace cxlUnpack.Tests
{
    [Collection("Process")]
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// HELLO spans two lines, the second one indented, so the text command's joining and
        /// trimming can be seen.
        /// </summary>
        private const string UiText = "#FILE_VERSION 1\n#FIELD_ID HELLO\nHello\n  world\n#FIELD_ID BYE\nGoodbye\n";
        private readonly TestFolder m_Folder = new TestFolder();

        public ProgramTests()
        {
            m_Folder.Write("src/data/localization/en/ui.en", UiText);
            m_Folder.Write("src/data/readme.txt", "plain readme text");
        }

        public void Dispose()
        {
            m_Folder.Dispose();
        }

        /// <summary>
        /// Console output and error go to one captured writer. The original writers are restored in
        /// finally, so a Main that throws still leaves the console as it was.
        /// </summary>
        private static string Run(out int exitCode, params string[] args)
        {
            TextWriter output = Console.Out, error = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            Console.SetError(captured);
            try
            {
                exitCode = Program.Main(args);
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
            return captured.ToString();
        }

        private string[] RunLines(params string[] args)
        {
            int exitCode;
            string output = Run(out exitCode, args);
            // A nonzero exit code fails the test and shows the printed output as the message.
            // Blank lines are dropped from the result.
            Assert.True(exitCode == 0, output);
            return output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        private string Pack(string sourceName, string packageName)
        {
            string packageFileName = m_Folder.PathOf(packageName);
            // Creates the package's folder first, for names such as paks/a.pak.
            Directory.CreateDirectory(Path.GetDirectoryName(packageFileName));
            RunLines("pack", m_Folder.PathOf(sourceName), packageFileName);
            return packageFileName;
        }

        [Fact]
        public void Pack_adds_every_file_and_replaces_an_existing_entry()
        {
            string packageFileName = m_Folder.PathOf("a.pak");

            // pack prints each entry name it adds, relative to the source folder and with forward
            // slashes.
            Assert.Equal(new[] { "data/localization/en/ui.en", "data/readme.txt" }, RunLines("pack", m_Folder.PathOf("src"), packageFileName));

            m_Folder.Write("src2/DATA/README.TXT", "patched readme");
            m_Folder.Write("src2/data/new.txt", "new file");
            // DATA/README.TXT matches data/readme.txt with case ignored, so it replaces that entry
            // in place, keeping its name and position. data/new.txt is appended.
            Assert.Equal(new[] { "DATA/README.TXT", "data/new.txt" }, RunLines("pack", m_Folder.PathOf("src2"), packageFileName));

            var entries = PackageUtility.GetPackageEntries(packageFileName);
            Assert.Equal(new[] { "data/localization/en/ui.en", "data/readme.txt", "data/new.txt" }, entries.Select(entry => entry.FullName));
            // pack compresses every entry, and entry 1 now holds the patched text.
            Assert.All(entries, entry => Assert.True(entry.IsCompressed));
            using (StreamReader reader = new StreamReader(entries[1].OpenRead()))
                Assert.Equal("patched readme", reader.ReadToEnd());
        }

        [Fact]
        public void List_prints_name_lengths_and_options_of_each_entry()
        {
            string[] lines = RunLines("list", Pack("src", "a.pak"));

            Assert.Equal(2, lines.Length);
            // Fields are tab-separated: the name, a positive length, 17 for the length of "plain
            // readme text", and the options.
            string[] fields = lines[1].Split('\t');
            Assert.Equal("data/readme.txt", fields[0]);
            Assert.True(int.Parse(fields[1]) > 0);
            Assert.Equal("17", fields[2]);
            Assert.Equal("Compressed", fields[3]);
        }

        [Fact]
        public void Unpack_extracts_a_package_into_the_output_folder()
        {
            RunLines("unpack", Pack("src", "a.pak"), m_Folder.PathOf("out"));

            Assert.Equal(UiText, File.ReadAllText(m_Folder.PathOf("out/data/localization/en/ui.en")));
            Assert.Equal("plain readme text", File.ReadAllText(m_Folder.PathOf("out/data/readme.txt")));
        }

        [Fact]
        public void Unpack_of_a_folder_lets_a_later_package_replace_an_entry()
        {
            Pack("src", "paks/a.pak");
            m_Folder.Write("patch/data/readme.txt", "patched readme");
            Pack("patch", "paks/a.patch");

            // Both packages hold data/readme.txt, and the text from a.patch is the one written.
            RunLines("unpack", m_Folder.PathOf("paks"), m_Folder.PathOf("out"));

            Assert.Equal(UiText, File.ReadAllText(m_Folder.PathOf("out/data/localization/en/ui.en")));
            Assert.Equal("patched readme", File.ReadAllText(m_Folder.PathOf("out/data/readme.txt")));
        }

        [Fact]
        public void Extract_writes_one_entry_to_a_file()
        {
            RunLines("extract", Pack("src", "a.pak") + "::data/readme.txt", m_Folder.PathOf("readme.txt"));

            Assert.Equal("plain readme text", File.ReadAllText(m_Folder.PathOf("readme.txt")));
        }

        [Fact]
        public void Errors_and_wrong_usage_print_a_message_and_return_1()
        {
            int exitCode;

            // Without "::entry" the name is not qualified. The error text goes to the captured
            // output and the exit code is 1.
            Assert.Equal("Error: Name is not a qualified fullname." + Environment.NewLine, Run(out exitCode, "extract", Pack("src", "a.pak"), m_Folder.PathOf("x")));
            Assert.Equal(1, exitCode);

            Assert.StartsWith("Usage:", Run(out exitCode, "list"));
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void Analyze_reports_a_valid_package_on_the_console_and_in_the_report_file()
        {
            int exitCode;
            string output = Run(out exitCode, "analyze", Pack("src", "a.pak"), m_Folder.PathOf("report.txt"));

            Assert.Equal(0, exitCode);
            Assert.Contains("Package is considered valid.", output);
            // The console output and the report file must match exactly.
            Assert.Equal(output, File.ReadAllText(m_Folder.PathOf("report.txt")));
        }

        [Fact]
        public void Files_lists_real_and_packaged_files_with_the_entry_that_serves_them()
        {
            string packageFileName = Pack("src", "game/Paks/a.pak");
            m_Folder.Write("game/data/readme.txt", "real readme");

            string[] lines = RunLines("files", m_Folder.PathOf("game"));

            // The readme exists both as a real file and in a.pak, and the real file serves it.
            // ui.en comes from the package, and the package itself is listed as Paks/a.pak.
            Assert.Contains("data/localization/en/ui.en\t" + packageFileName + "::data/localization/en/ui.en", lines);
            Assert.Contains("data/readme.txt\t" + m_Folder.PathOf("game/data/readme.txt"), lines);
            Assert.Contains("Paks/a.pak\t" + packageFileName, lines);
            Assert.Equal(3, lines.Length);
        }

        [Fact]
        public void Text_prints_the_localized_text_of_an_id()
        {
            Pack("src", "game/Paks/a.pak");
            int exitCode;

            // Hello and the trimmed "world" are joined with \r\n.
            Assert.Equal("Hello\r\nworld" + Environment.NewLine, Run(out exitCode, "text", m_Folder.PathOf("game"), "HELLO", "en"));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void Install_prints_the_installation_values_from_the_registry()
        {
            // Points Mono's registry emulation at a folder inside the test folder. The variable
            // stays set for the whole process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", m_Folder.PathOf("registry"));
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Monte Cristo\Cities XL";
            // Each registry value appears under its own output name. HD_PATH becomes the directory
            // name, LANGUAGE and SELECTED_LANGUAGE become the two languages, and the GUID under
            // the key suffixed _GUID becomes the installation id.
            Registry.SetValue(key, "HD_PATH", "/games/cxl");
            Registry.SetValue(key, "LANGUAGE", "7");
            Registry.SetValue(key, "SELECTED_LANGUAGE", "9");
            Registry.SetValue(key + "_GUID", "GUID", "0f8fad5b-d9cb-469f-a165-70867728950e");

            Assert.Equal(new[]
            {
                "InstallationDirectoryName: /games/cxl",
                "InstallationId: 0f8fad5b-d9cb-469f-a165-70867728950e",
                "InstallationLanguage: 7",
                "InstallationLanguageSelected: 9",
            }, RunLines("install"));
        }
    }
}
