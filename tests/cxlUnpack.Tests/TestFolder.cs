using System;
using System.IO;

namespace cxlUnpack.Tests
{
    /// <summary>A temporary folder for one test's input and output, deleted afterwards.</summary>
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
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
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, text);
            return fileName;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
