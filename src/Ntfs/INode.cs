namespace DiskSpaceCleaner.Ntfs
{
    /// <summary>
    /// A file or folder of the volume, as read from its master file table record.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// Index of the node's record in the master file table.
        /// </summary>
        uint NodeIndex { get; }

        /// <summary>
        /// Record index of the folder that holds the node; the root folder is record 5.
        /// </summary>
        uint ParentNodeIndex { get; }

        Attributes Attributes { get; }

        string FullName { get; }

        /// <summary>
        /// Length of the node's unnamed data stream in bytes; 0 for folders.
        /// </summary>
        ulong Size { get; }
    }
}
