/*
 * Sends the AI the current path, a list of AIDirectoryInfo trees under it and an optional count
 * per file extension, each under a short JSON key.
 */
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// AI 目录数据请求（NEXUS v3 协议）
    /// </summary>
    public class AIDirectoryRequest
    {
        [JsonPropertyName("cur")]
        public string CurrentPath { get; set; } = string.Empty;

        [JsonPropertyName("dirs")]
        public List<AIDirectoryInfo> Directories { get; set; } = new List<AIDirectoryInfo>();
        
        [JsonPropertyName("ext_sum")]
        public Dictionary<string, int>? ExtensionSummary { get; set; }
    }
}
