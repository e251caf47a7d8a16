namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// A direct subfolder or file of the folder shown in the content list.
    /// </summary>
    public class FolderContentItem
    {
        public string Name { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public long Size { get; set; }
        public string Type { get; set; } = string.Empty;
        public DateTime LastModified { get; set; }
        public bool IsDirectory { get; set; }
    }
}
