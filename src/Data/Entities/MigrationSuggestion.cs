namespace DiskSpaceCleaner.Data.Entities
{
    /// <summary>
    /// Migration advice for the folders whose path matches PathPattern.
    /// </summary>
    public class MigrationSuggestion
    {
        public int Id { get; set; }
        public string PathPattern { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        public bool Recommended { get; set; }
        public bool IsFromAI { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
