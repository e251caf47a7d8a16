namespace DiskSpaceCleaner.Data.Entities
{
    /// <summary>
    /// Description, cleanup recommendation and migration advice for the folders whose path
    /// matches PathPattern.
    /// </summary>
    public class FolderDescription
    {
        public int Id { get; set; }
        /// <summary>
        /// Non-nullable with an empty default, so EF Core maps it as a required column.
        /// </summary>
        public string PathPattern { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? CleanupRecommendation { get; set; }
        public bool IsFromAI { get; set; }
        public string? Tag { get; set; }
        /// <summary>
        /// One optional text per language, kept apart from Description.
        /// </summary>
        public string? EnDescription { get; set; }
        public string? ZhDescription { get; set; }
        public string? DeDescription { get; set; }
        public string? RuDescription { get; set; }
        public string? JaDescription { get; set; }
        public string? FrDescription { get; set; }
        public string? EsDescription { get; set; }
        public string? MigrationReason { get; set; }
        public bool Recommended { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
