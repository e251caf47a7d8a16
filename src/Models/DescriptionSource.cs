namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Source of a folder description.
    /// </summary>
    public enum DescriptionSource
    {
        /// <summary>
        /// None is zero, so an uninitialised source means no description.
        /// </summary>
        None = 0,
        Database = 1,
        AI = 2
    }
}
