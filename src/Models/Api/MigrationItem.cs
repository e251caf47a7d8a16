using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// A folder the AI suggests moving to another drive（NEXUS v3 协议）.
    /// </summary>
    public class MigrationItem
    {
        [JsonPropertyName("p")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("r")]
        public string Reason { get; set; } = string.Empty;

        [JsonPropertyName("s")]
        public long Size { get; set; }
    }
}
