namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Content type tag of a folder.
    /// </summary>
    public enum FolderTag
    {
        /// <summary>
        /// Pictures is zero, so a default value reads as Pictures, not Unknown.
        /// </summary>
        Pictures = 0,
        Documents = 1,
        Program = 2,
        AppData = 3,
        Database = 4,
        Cache = 5,
        Video = 6,
        Audio = 7,
        Archives = 8,
        System = 9,
        Downloads = 10,
        Unknown = 11
    }
}
