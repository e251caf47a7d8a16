using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// AI 命令（NEXUS v3 协议）: SCAN describes a folder, EXPLORE asks for its subfolders,
    /// EXPAND asks for several levels of them.
    /// </summary>
    public class AICommand
    {
        [JsonPropertyName("act")]
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// Name of a folder of the request, or its full path.
        /// </summary>
        [JsonPropertyName("n")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("desc")]
        public string? Description { get; set; }

        [JsonPropertyName("rec")]
        public string? CleanupRecommendation { get; set; }

        /// <summary>
        /// A FolderTag name.
        /// </summary>
        [JsonPropertyName("tag")]
        public string? Tag { get; set; }

        [JsonPropertyName("th")]
        public string? Thoughts { get; set; }
    }
}
