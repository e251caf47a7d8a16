/*
 * Asks the AI for migration advice by sending a list of applications, whether the drive is an SSD,
 * and optional source types, each under an explicit JSON name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// AI 迁移建议请求（NEXUS v3 协议）
    /// </summary>
    public class AIMigrationRequest
    {
        [JsonPropertyName("applications")]
        public List<MigrationApplicationInfo> Applications { get; set; } = new List<MigrationApplicationInfo>();
        
        [JsonPropertyName("is_ssd")]
        public bool IsSSD { get; set; }
        
        [JsonPropertyName("source_types")]
        public List<string>? SourceTypes { get; set; }
    }
}
