namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 迁移建议 DTO
    /// </summary>
    public class MigrationSuggestionDto
    {
        public string PathPattern { get; set; } = string.Empty;
        /// <summary>
        /// Empty by default, so a new object serializes Reason as an empty string rather than null.
        /// </summary>
        public string Reason { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool Recommended { get; set; }
        public bool IsFromAI { get; set; }
    }
}
