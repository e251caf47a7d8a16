using System;

namespace DiskSpaceCleaner.Ntfs
{
    /// <summary>
    /// Amount of information retrieved for each node.
    /// </summary>
    [Flags]
    public enum RetrieveMode
    {
        Minimal = 0,
        StandardInformations = 1,
        Streams = 2,
        Fragments = 4,
        /// <summary>
        /// All is the union of the three flags, 1 | 2 | 4.
        /// </summary>
        All = 7
    }
}
