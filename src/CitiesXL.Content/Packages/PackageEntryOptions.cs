/*
 * Bit flags stored as an int in each package index record.
 */
using System;

namespace CitiesXL.Content.Packages
{
    [Flags]
    public enum PackageEntryOptions
    {
        None = 0,
        UnknownOption_0x1 = 0x00000001,
        Compressed = 0x00000100,
    }
}
