/*
 * Flags for Package.SaveAs; DoNotChangeFileName skips committing the saved state.
 */
using System;

namespace CitiesXL.Content.Packages
{
    [Flags]
    public enum PackageSaveOptions
    {
        None = 0x00000000,
        DoNotChangeFileName = 0x00000001,
    }
}
