using System.Collections.Generic;

namespace DiskSpaceCleaner.Ntfs
{
    /// <summary>
    /// A data stream of a file.
    /// </summary>
    public interface IStream
    {
        string Name { get; }

        /// <summary>
        /// Length in bytes.
        /// </summary>
        ulong Size { get; }

        IList<IFragment> Fragments { get; }
    }
}
