/*
 * Bit flags for a file's attribute word, held in a ulong. Each member is a single bit, so values
 * combine with bitwise OR and are tested with masks or HasFlag.
 */
using System;

namespace DiskSpaceCleaner.Ntfs
{
    /// <summary>
    /// NTFS file attributes.
    /// </summary>
    [Flags]
    public enum Attributes : ulong
    {
        ReadOnly = 1,
        Hidden = 2,
        System = 4,
        Directory = 16,
        Archive = 32,
        Device = 64,
        Normal = 128,
        Temporary = 256,
        SparseFile = 512,
        ReparsePoint = 1024,
        Compressed = 2048,
        Offline = 4096,
        NotContentIndexed = 8192,
        Encrypted = 16384
    }
}
