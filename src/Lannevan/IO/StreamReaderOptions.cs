/*
 * Combinable bit flags for reading a stream: leave it open, restore position.
 */
using System;

namespace Lannevan.IO
{
    [Flags]
    public enum StreamReaderOptions
    {
        None = 0x00000000,
        LeaveOpen = 0x00000001,
        RestorePosition = 0x00000002,
    }
}
