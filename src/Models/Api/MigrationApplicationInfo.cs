using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// An application folder sent for migration analysis（NEXUS v3 协议）.
    /// </summary>
    public class MigrationApplicationInfo
    {
        [JsonPropertyName("n")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("p")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("s")]
        public long Size { get; set; }

        [JsonPropertyName("t")]
        public string SourceType { get; set; } = string.Empty;
    }
}
