/*
 * Describes one directory node in the AI protocol's JSON by name, size and age, and nests child
 * nodes under "sub" to form a tree.
 */
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// AI 目录信息节点（NEXUS v3 协议）
    /// </summary>
    public class AIDirectoryInfo
    {
        [JsonPropertyName("n")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("s")]
        public long Size { get; set; }

        [JsonPropertyName("d")]
        public int LastModifiedDays { get; set; }

        [JsonPropertyName("sub")]
        public List<AIDirectoryInfo>? Subdirectories { get; set; }
    }
}
