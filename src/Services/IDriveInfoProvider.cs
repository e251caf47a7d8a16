namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for retrieving drive information.
    /// </summary>
    public interface IDriveInfoProvider
    {
        /// <summary>
        /// Gets available free space on a drive.
        /// </summary>
        long GetAvailableFreeSpace(string driveName);
    }
}
