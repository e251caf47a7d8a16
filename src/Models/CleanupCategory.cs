namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Category of an auto-clean item.
    /// </summary>
    public enum CleanupCategory
    {
        /// <summary>
        /// Stored numeric values; reordering or renumbering changes the meaning of saved
        /// categories.
        /// </summary>
        SystemCore = 0,
        CacheAndTemp = 1,
        LogsAndDiagnostics = 2,
        Applications = 3,
        Virtualization = 4,
        SystemOptimization = 5,
        AIAutoClean = 6
    }
}
