namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Progress of a scan. The MFT scanner puts its status text in CurrentDirectory.
    /// </summary>
    public class ScanProgressEventArgs : EventArgs
    {
        public string CurrentDirectory { get; set; } = string.Empty;
        public int ScannedDirectories { get; set; }
        public int TotalDirectories { get; set; }
    }
}
