/*
 * Helpers for slash-separated virtual paths, plus an error-code enum and an entry collection
 * backed by a List. Normalize turns every backslash into a forward slash. GetDirectoryName and
 * GetFileName normalize first and then split at the last slash. GetExtension scans the raw string
 * itself and stops at a slash, a backslash or a colon. The collection gives the base Collection
 * its own List, so it can expose that list's Capacity and Sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace CitiesXL.Content.Files
{
    /// <summary>
    /// Error codes stored as int values; NotFound carries the value 404.
    /// </summary>
    public enum VirtualFileSystemError : int
    {
        None = 0,

        /// <summary>
        ///   Specified resource could not be found.
        /// </summary>
        NotFound = 404,
    }

    public static class VirtualPath
    {
        #region Normalize
        /// <summary>
        /// Throws on null. Otherwise it only swaps separators, so "a\\b/c" becomes "a/b/c" and no
        /// other character changes.
        /// </summary>
        public static string Normalize(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            return path.Replace('\\', '/');
        }
        #endregion

        public static string GetDirectoryName(string virtualPath)
        {
            virtualPath = Normalize(virtualPath);

            // Takes everything before the last slash: "x\\y\\z.dat" gives "x/y", while "z.dat" and
            // "/z.dat" both give an empty string.
            int i = virtualPath.LastIndexOf('/');
            if (i >= 0)
            {
                return virtualPath.Substring(0, i);
            }
            else
            {
                return string.Empty;
            }
        }


        #region GetFileName
        internal static string GetFileName(string virtualPath)
        {
            virtualPath = Normalize(virtualPath);

            int i = virtualPath.LastIndexOf('/');
            if (i >= 0)
            {
                // Takes the text after the last slash, so "a/b.txt" gives "b.txt" and a trailing
                // slash gives an empty string. A path with no slash comes back whole.
                return virtualPath.Substring(i + 1, virtualPath.Length - i - 1);
            }
            else
            {
                return virtualPath;
            }
        }
        #endregion

        public static string GetExtension(string virtualPath)
        {
            Debug.Assert(virtualPath != null, "GetExtension has not to be called for empty virtual paths");

            char[] chars = virtualPath.ToCharArray();
            int index = chars.Length;
            char trimChar;

            // Scans from right to left so the last dot wins: "d/f.tar.gz" gives ".gz" with the dot
            // included, and "d.v1/f" gives an empty string because the slash is met first.
            while (--index >= 0)
            {
                trimChar = chars[index];

                switch (trimChar)
                {
                    case '.': // '.': Dot (start of extension)
                        return new string(chars, index, chars.Length - index);

                    // Stop (inside folder name)
                    case '/': // '/': Standard Slash
                    case ':': // ':': Colon
                    case '\\': // '\': Backslash, international standard
                        return string.Empty;
                }
            }

            return string.Empty;
        }
    }


    public class VirtualFileSystemEntryCollection : Collection<VirtualFileSystemEntry>
    {
        #region Construction
        public VirtualFileSystemEntryCollection()
            : base(new List<VirtualFileSystemEntry>())
        { }

        public VirtualFileSystemEntryCollection(int capacity)
            : base(new List<VirtualFileSystemEntry>(capacity))
        { }
        #endregion
        #region List
        [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
        private List<VirtualFileSystemEntry> List
        {
            // The cast holds because both constructors hand the base class a List.
            get { return (List<VirtualFileSystemEntry>)Items; }
        }
        #endregion
        #region Capacity
        public int Capacity
        {
            get { return List.Capacity; }
            set { List.Capacity = value; }
        }
        #endregion

        public void Sort(IComparer<VirtualFileSystemEntry> comparer)
        {
            List.Sort(comparer);
        }
    }
}
