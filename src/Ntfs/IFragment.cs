namespace DiskSpaceCleaner.Ntfs
{
    /// <summary>
    /// A fragment of a stream on the volume.
    /// </summary>
    public interface IFragment
    {
        /// <summary>
        /// Cluster number on the volume where this fragment begins.
        /// </summary>
        ulong Lcn { get; }

        /// <summary>
        /// Virtual cluster just past this fragment; the previous fragment's NextVcn gives its
        /// start.
        /// </summary>
        ulong NextVcn { get; }
    }
}
