/*
 * Orders virtual file system entries by name ignoring case and, for equal names, by source, so the
 * first of a run is the copy to use. A loose file and a packaged one are ordered by
 * PreferPackagedFiles. For two packaged entries, the one whose package file name sorts later comes
 * first. Descending reverses the result, and SortNullToBegin places null entries.
 */
using System;
using System.Collections.Generic;

namespace CitiesXL.Content.Files
{
    public class VirtualFileSystemEntryComparer : IComparer<VirtualFileSystemEntry>
    {
        private bool m_PreferPackagedFiles;
        private bool m_Descending;
        private bool m_SortNullToBegin;

        public int Compare(VirtualFileSystemEntry x, VirtualFileSystemEntry y)
        {
            bool xNull = (x == null), yNull = (y == null);
            if (xNull != yNull)
            {
                if (xNull) return SortNullToBegin ? -1 : 1;
                return SortNullToBegin ? 1 : -1;
            }
            else
                if (xNull) return 0;
            int compare = StringComparer.CurrentCultureIgnoreCase.Compare(x.FullName, y.FullName);
            if (compare == 0)
            {
                PackagedVirtualFileSystemEntry xp = x as PackagedVirtualFileSystemEntry, yp = y as PackagedVirtualFileSystemEntry;

                xNull = (xp == null); yNull = (yp == null);
                if (xNull != yNull)
                    compare = xNull ^ PreferPackagedFiles ? -1 : 1;
                else
                    if (!xNull) compare = -string.Compare(xp.PackageFileName, yp.PackageFileName, StringComparison.CurrentCultureIgnoreCase);
            }
            if (Descending) compare = -compare;
            return compare;
        }

        public bool PreferPackagedFiles
        {
            get { return m_PreferPackagedFiles; }
            set { m_PreferPackagedFiles = value; }
        }

        public bool Descending
        {
            get { return m_Descending; }
            set { m_Descending = value; }
        }

        public bool SortNullToBegin
        {
            get { return m_SortNullToBegin; }
            set { m_SortNullToBegin = value; }
        }
    }
}
