/*
 * Merges the loose files under a game root folder with the entries of the .pak and .patch archives
 * in its Paks folder into one lookup keyed by relative name. Initialize fills a flat entry list
 * and a name table. When a name occurs more than once, the table keeps the winner chosen by load
 * order and the comparer, so PreferPackagedFiles decides whether archives or loose files win.
 * Files is built lazily from the list and groups every copy of a name; the Directories tree is
 * then built from Files. Changing the root or the preference calls Clear, so everything is rebuilt
 * on next access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;

namespace CitiesXL.Content.Files
{
    using CitiesXL.Content.Packages;

    public class VirtualFileSystem
    {
        private string m_GameRootDirectoryName;
        private bool m_PreferPackagedFiles;
        private bool m_IsInitialized;

        private VirtualFileDictionary m_Files;
        private VirtualDirectoryCollection m_Directories;
        private bool m_HierarchyInitialized;
        private VirtualDirectory m_RootDirectory;

        /// <summary>
        /// Guards the lazy builds of the tables, the file dictionary and the directory tree.
        /// </summary>
        private readonly object SyncLock = new object();

        /// <summary>
        /// Decides which copy wins when several entries share a name; the default comparer is kept
        /// in step with PreferPackagedFiles.
        /// </summary>
        private IComparer<VirtualFileSystemEntry> m_Comparer = new VirtualFileSystemEntryComparer();
        /// <summary>
        /// Holds one winning entry per name, matched with the default case-sensitive key
        /// comparison.
        /// </summary>
        private Dictionary<string, VirtualFileSystemEntry> m_EntryTable = new Dictionary<string, VirtualFileSystemEntry>();
        /// <summary>
        /// Holds every entry read, duplicates included; it is sorted in place when Files is built.
        /// </summary>
        private List<VirtualFileSystemEntry> m_EntryList = new List<VirtualFileSystemEntry>();
        /// <summary>
        /// Replaced by the case-insensitive lookup that EnsureHierarchy builds.
        /// </summary>
        private Dictionary<string, VirtualDirectory> m_DirectoryLookup = new Dictionary<string, VirtualDirectory>(StringComparer.CurrentCultureIgnoreCase);

        public VirtualFileSystem() { }

        public VirtualFileSystem(string gameRootDirectoryName)
        {
            m_GameRootDirectoryName = gameRootDirectoryName;
        }

        public string GameRootDirectoryName
        {
            get { return m_GameRootDirectoryName; }
            // Only a change that differs by more than case clears the loaded data; going from
            // "C:\Game" to "c:\game" keeps it.
            set
            {
                if (!string.Equals(m_GameRootDirectoryName, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    m_GameRootDirectoryName = value;
                    Clear();
                }
            }
        }

        public bool PreferPackagedFiles
        {
            get { return m_PreferPackagedFiles; }
            set
            {
                // Updates the default comparer and clears the loaded data, because the winner of
                // each duplicate name is decided while loading.
                if (value != m_PreferPackagedFiles)
                {
                    m_PreferPackagedFiles = value;
                    VirtualFileSystemEntryComparer comparer = m_Comparer as VirtualFileSystemEntryComparer;
                    if (comparer != null) comparer.PreferPackagedFiles = value;
                    Clear();
                }
            }
        }

        /// <summary>
        /// Leaves m_Directories and m_RootDirectory in place, but resetting the hierarchy flag
        /// makes the next access rebuild them.
        /// </summary>
        public void Clear()
        {
            m_IsInitialized = false;
            m_EntryTable.Clear();
            m_EntryList.Clear();
            m_Files = null;
            m_HierarchyInitialized = false;
        }

        public void Initialize()
        {
            Clear();

            // Load order matters. ReadRealEntries never replaces a name already in the table,
            // while ReadPackagedEntries replaces one only when the comparer ranks the new entry
            // first. Reading archives first lets them win over loose files. Reading loose files
            // first keeps them, because the default comparer then ranks loose files ahead of
            // packaged ones.
            if (PreferPackagedFiles)
            {
                ReadPackagedEntries();
                ReadRealEntries();
            }
            else
            {
                ReadRealEntries();
                ReadPackagedEntries();
            }

            // The flag is set last, so the unlocked check in EnsureInitialized sees true only
            // after both reads have finished.
            m_IsInitialized = true;
        }

        private void ReadRealEntries()
        {
            DirectoryInfo di = new DirectoryInfo(GameRootDirectoryName);
            FileInfo[] files = di.GetFiles("*", SearchOption.AllDirectories);
            string root = Path.GetFullPath(GameRootDirectoryName);
            // Trims a trailing separator so the Substring below removes exactly one separator:
            // with root "C:\Game", the file "C:\Game\Data\a.xml" gets the name "Data\a.xml".
            if (root.EndsWith(Path.DirectorySeparatorChar.ToString())) root = root.Substring(0, root.Length - 1);

            foreach (FileInfo fi in files)
            {
                VirtualFileSystemEntry vse = new RealVirtualFileSystemEntry(fi, fi.FullName.Substring(root.Length + 1));
                m_EntryList.Add(vse);

                // The first loose file with a given name keeps the table slot; later duplicates
                // stay only in the list.
                if (!m_EntryTable.ContainsKey(vse.FullName))
                {
                    m_EntryTable.Add(vse.FullName, vse);
                }
            }
        }

        private void ReadPackagedEntries()
        {
            // Only files directly inside Paks are read, the .pak names first and then the .patch
            // names.
            string paksPath = Path.Combine(GameRootDirectoryName, "Paks");
            List<String> pakFileNames = new List<string>();
            pakFileNames.AddRange(Directory.GetFiles(paksPath, "*.pak", SearchOption.TopDirectoryOnly));
            pakFileNames.AddRange(Directory.GetFiles(paksPath, "*.patch", SearchOption.TopDirectoryOnly));
            foreach (string pakFileName in pakFileNames)
            {
                ReadOnlyCollection<PackageEntryInfo> entries = PackageUtility.GetPackageEntries(pakFileName);
                foreach (PackageEntryInfo packageEntry in entries)
                {
                    VirtualFileSystemEntry vse = new PackagedVirtualFileSystemEntry(packageEntry);
                    m_EntryList.Add(vse);

                    VirtualFileSystemEntry existingVse;
                    if (!m_EntryTable.TryGetValue(vse.FullName, out existingVse))
                    {
                        m_EntryTable.Add(vse.FullName, vse);
                    }
                    else if (this.Comparer.Compare(vse, existingVse) < 0)
                    {
                        // Between two archives, the default comparer ranks first the entry whose
                        // package file name sorts later, so an entry from b.patch replaces one
                        // from a.pak.
                        m_EntryTable[vse.FullName] = vse;
                    }
                }
            }
        }

        /// <summary>
        /// Setting the comparer does not clear loaded data, so it only affects tables built
        /// afterwards.
        /// </summary>
        public IComparer<VirtualFileSystemEntry> Comparer
        {
            get { return m_Comparer; }
            set
            {
                if (value == null) throw new ArgumentNullException();
                m_Comparer = value;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return m_IsInitialized;
            }
        }

        /// <summary>
        /// The unlocked test skips the lock once loading is done; the locked retest stops two
        /// threads from both running Initialize.
        /// </summary>
        public void EnsureInitialized()
        {
            if (!IsInitialized)
            {
                lock (SyncLock)
                {
                    if (!IsInitialized)
                        Initialize();
                }
            }
        }

        public bool TryGetEntry(string fullName, out VirtualFileSystemEntry entry)
        {
            if (fullName == null) throw new ArgumentNullException("fullName");
            if (fullName.Length == 0) throw new ArgumentException("Argument cannot be an empty string.", "fullName");
            EnsureInitialized();
            // Keys use forward slashes, so "Data\a.xml" and "Data/a.xml" look up the same
            // case-sensitive key.
            fullName = fullName.Replace('\\', '/');
            return m_EntryTable.TryGetValue(fullName, out entry);
        }

        public bool ContainsEntry(string fullName)
        {
            if (fullName == null) throw new ArgumentNullException("fullName");
            if (fullName.Length == 0) throw new ArgumentException("Argument cannot be an empty string.", "fullName");
            EnsureInitialized();
            fullName = fullName.Replace('\\', '/');
            return m_EntryTable.ContainsKey(fullName);
        }

        public VirtualFileSystemEntry GetEntry(string fullName)
        {
            if (fullName == null) throw new ArgumentNullException("fullName");
            if (fullName.Length == 0) throw new ArgumentException("Argument cannot be an empty string.", "fullName");
            EnsureInitialized();
            fullName = fullName.Replace('\\', '/');

            VirtualFileSystemEntry entry;
            // Unlike TryGetEntry, a missing name raises the exception built by
            // VirtualFileSystemException.CreateNotFound.
            if (!m_EntryTable.TryGetValue(fullName, out entry))
                throw VirtualFileSystemException.CreateNotFound(fullName);

            return entry;
        }

        public VirtualFileDictionary Files
        {
            get
            {
                // Built on first access and kept until Clear.
                if (m_Files == null)
                    InitializeFiles();

                return m_Files;
            }
        }

        public VirtualDirectoryCollection Directories
        {
            get
            {
                EnsureHierarchy();
                return m_Directories;
            }
        }

        /// <summary>
        /// Sorting by the comparer puts the preferred copy of each name first in its
        /// VirtualFile.Entries, because later duplicates are appended behind it.
        /// </summary>
        private void InitializeFiles()
        {
            EnsureInitialized();

            lock (SyncLock)
            {
                VirtualFileDictionary dictionary = new VirtualFileDictionary();

                m_EntryList.Sort(this.Comparer);

                foreach (VirtualFileSystemEntry entry in m_EntryList)
                {
                    VirtualFile file;
                    if (!dictionary.TryGetFile(entry.FullName, out file))
                    {
                        file = new VirtualFile();
                        file.Entries.Add(entry);
                        dictionary.Add(file);
                    }
                    else
                    {
                        file.Entries.Add(entry);
                    }
                }

                m_Files = dictionary;
            }
        }

        /// <summary>
        /// Creates the directory for a slash-separated name, first creating any missing ancestors
        /// by recursion, and registers each new directory in the lookup. With only the root
        /// present, "a/b/c" creates "a" under the root, then "a/b", then "a/b/c".
        /// </summary>
        private VirtualDirectory CreateDirectories(Dictionary<string, VirtualDirectory> directoryLookup, string directoryName, VirtualDirectory rootDirectory)
        {
            int lastIndex = directoryName.Length - 1;
            // Searching back from the last character finds the last slash; -1 marks a top-level
            // name whose parent is the root.
            lastIndex = directoryName.LastIndexOf('/', lastIndex);

            VirtualDirectory parentDirectory;
            if (lastIndex == -1)
            {
                parentDirectory = rootDirectory;
            }
            else
            {
                string parentDirectoryName = directoryName.Substring(0, lastIndex);
                if (!directoryLookup.TryGetValue(parentDirectoryName, out parentDirectory))
                    parentDirectory = CreateDirectories(directoryLookup, parentDirectoryName, rootDirectory);
            }

            VirtualDirectory directory = new VirtualDirectory();
            directory.FileSystem = this;
            directory.FullName = directoryName;
            directory.ParentDirectory = parentDirectory;
            // Registering the new directory lets later files in the same directory find it without
            // recursion.
            parentDirectory.Directories.Add(directory);
            directoryLookup.Add(directoryName, directory);
            return directory;
        }

        public void EnsureHierarchy()
        {
            EnsureInitialized();

            lock (SyncLock)
            {
                if (!m_HierarchyInitialized)
                {
                    // Reading Files here builds the file dictionary first if it does not yet
                    // exist.
                    Queue<VirtualFile> queue = new Queue<VirtualFile>(this.Files);
                    Dictionary<string, VirtualDirectory> directories = new Dictionary<string, VirtualDirectory>(StringComparer.CurrentCultureIgnoreCase);
                    VirtualDirectory rootDir = new VirtualDirectory();
                    rootDir.FileSystem = this;
                    rootDir.FullName = string.Empty;
                    // The root is registered under the empty name, so a file whose DirectoryName
                    // is empty goes straight into it.
                    directories.Add(string.Empty, rootDir);

                    while (queue.Count > 0)
                    {
                        VirtualFile file = queue.Dequeue();

                        string directoryName = file.DirectoryName;

                        VirtualDirectory parentDirectory;
                        if (!directories.TryGetValue(directoryName, out parentDirectory))
                            parentDirectory = CreateDirectories(directories, directoryName, rootDir);

                        parentDirectory.Files.Add(file);
                    }

                    // The root is included in the collection under the empty name.
                    VirtualDirectoryCollection directoryCollection = new VirtualDirectoryCollection(directories.Values);

                    m_RootDirectory = rootDir;
                    // The tree is published only after it is complete, and the flag is set last.
                    m_DirectoryLookup = directories;
                    m_Directories = directoryCollection;

                    m_HierarchyInitialized = true;
                }
            }
        }

        public IEnumerable<VirtualFileSystemEntry> GetEntries(string path)
        {
            return this.GetEntries(path, "*");
        }

        /// <summary>
        /// Searches only the winning entries in the name table. As an iterator it runs, loading
        /// included, on first enumeration and not at the call.
        /// </summary>
        public IEnumerable<VirtualFileSystemEntry> GetEntries(string path, string extension)
        {
            EnsureInitialized();
            path = VirtualPath.Normalize(path);
            // Simple asterisk-only filter
            extension = Regex.Escape(extension);
            // "*.xml" escapes to "\*\.xml" and becomes ".*\.xml$", which matches any name ending
            // in .xml regardless of case.
            extension = extension.Replace(@"\*", ".*") + "$";
            Regex r = new Regex(extension, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            foreach (VirtualFileSystemEntry en in m_EntryTable.Values)
            {
                // The prefix test ignores case, and the pattern is tested against the whole
                // FullName, not just the part after path.
                if (en.FullName.StartsWith(path, StringComparison.CurrentCultureIgnoreCase) && r.IsMatch(en.FullName))
                {
                    yield return en;
                }
            }
        }

        public VirtualDirectory RootDirectory
        {
            get
            {
                this.EnsureHierarchy();
                return m_RootDirectory;
            }
        }

        /// <summary>
        /// Builds the parent through CreateVirtual rather than reading it from the built hierarchy.
        /// </summary>
        public VirtualDirectory GetParentDirectory(string directoryName)
        {
            string parentDirectoryName = VirtualPath.GetDirectoryName(directoryName);
            return VirtualDirectory.CreateVirtual(this, parentDirectoryName);
        }

        /// <summary>
        /// Lazily yields each immediate child directory below directoryName once, deriving the
        /// children from the directory names of files.
        /// </summary>
        public IEnumerable<VirtualDirectory> GetDirectories(string directoryName)
        {
            EnsureInitialized();

            directoryName = VirtualPath.Normalize(directoryName);

            string directoryNamePrefix = directoryName;
            // Null, empty or "/" means the root, which the empty prefix matches. Otherwise a
            // trailing slash is added so that "a" does not match "ab/...".
            if (directoryNamePrefix == null || directoryNamePrefix.Length == 0 || directoryNamePrefix == "/")
                directoryNamePrefix = "";
            else
                if (!directoryNamePrefix.EndsWith("/"))
                    directoryNamePrefix += "/";

            Dictionary<string, VirtualDirectory> directories = new Dictionary<string, VirtualDirectory>(StringComparer.CurrentCultureIgnoreCase);

            foreach (VirtualFile file in this.Files)
            {
                string directoryPath = file.DirectoryName;
                if (!directoryPath.StartsWith(directoryNamePrefix)) continue;
                if (directoryPath.Length == 0) continue;
                // Cuts the path at the slash that ends the child's name. With prefix "a/", the
                // path "a/b/c" finds the slash at index 3 and gives "a/b"; with the empty prefix,
                // "x/y" gives "x".
                int childEnd = directoryPath.IndexOf('/', directoryNamePrefix.Length + 1);
                if (childEnd > -1) directoryPath = directoryPath.Substring(0, childEnd);
                // A child already yielded for an earlier file is skipped.
                if (directories.ContainsKey(directoryPath)) continue;

                VirtualDirectory newDir = new VirtualDirectory();
                newDir.FileSystem = this;
                newDir.FullName = directoryPath;
                directories.Add(directoryPath, newDir);
                yield return newDir;
            }
        }
    }
}
