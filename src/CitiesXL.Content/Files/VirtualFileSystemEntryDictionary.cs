/*
 * Keyed collection of virtual file system entries, indexed by FullName ignoring case.
 */
using System;
using System.Collections.Generic;

namespace CitiesXL.Content.Files
{
    public class VirtualFileSystemEntryDictionary : System.Collections.ObjectModel.KeyedCollection<string, VirtualFileSystemEntry>
    {
        public VirtualFileSystemEntryDictionary()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {

        }

        protected override string GetKeyForItem(VirtualFileSystemEntry item)
        {
            return item.FullName;
        }

        public bool TryGetEntry(string fullName, out VirtualFileSystemEntry entry)
        {
            // KeyedCollection builds its inner Dictionary only once items are added, so an empty
            // collection answers here without touching it.
            if (this.Count == 0)
            {
                entry = null;
                return false;
            }
            return this.Dictionary.TryGetValue(fullName, out entry);
        }
    }
}
