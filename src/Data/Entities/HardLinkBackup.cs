namespace DiskSpaceCleaner.Data.Entities
{
    /// <summary>
    /// A folder moved to DestinationPath with a junction left at SourcePath.
    /// </summary>
    public class HardLinkBackup
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string SourcePath { get; set; } = string.Empty;
        public string DestinationPath { get; set; } = string.Empty;
        public long FileSize { get; set; }
        public string Status { get; set; } = "Active";
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
