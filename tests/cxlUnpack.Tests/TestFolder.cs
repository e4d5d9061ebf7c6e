/*
 * Gives each test its own folder under the temp path, with helpers to build paths in it, write
 * text files and build packages from texts. Dispose deletes the folder and everything in it.
 */
using System;
using System.IO;
using CitiesXL.Content.Packages;

namespace cxlUnpack.Tests
{
    /// <summary>A temporary folder for one test's input and output, deleted afterwards.</summary>
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            // The GUID in N format, 32 hex digits without hyphens, keeps the folders of parallel
            // tests apart.
            Root = Path.Combine(Path.GetTempPath(), "cxlUnpack.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string PathOf(string name)
        {
            return Path.Combine(Root, name);
        }

        public string Write(string name, string text)
        {
            string fileName = PathOf(name);
            // Names may contain folders, so the parent folders are created first.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, text);
            return fileName;
        }

        /// <summary>Writes the texts to files and saves them as the entries of a new package.</summary>
        public string Package(string packageName, params (string Name, string Text, bool Compressed)[] entries)
        {
            Package package = new Package();
            foreach (var item in entries)
            {
                PackageEntry entry = new PackageEntry();
                // Source files go under in/<package name>/, so packages built in one folder from
                // the same entry names do not share source files.
                entry.SetFile(Write("in/" + packageName + "/" + item.Name, item.Text), item.Name);
                entry.IsCompressed = item.Compressed;
                package.Entries.Add(entry);
            }
            string packageFileName = PathOf(packageName);
            Directory.CreateDirectory(Path.GetDirectoryName(packageFileName));
            package.SaveAs(packageFileName);
            return packageFileName;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
