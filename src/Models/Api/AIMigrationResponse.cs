/*
 * Holds the AI's migration answer as a MigrationItem list that starts empty, so it is not null
 * unless replaced.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// AI 迁移建议响应（NEXUS v3 协议）
    /// </summary>
    public class AIMigrationResponse
    {
        [JsonPropertyName("migrations")]
        public List<MigrationItem> Migrations { get; set; } = new List<MigrationItem>();
    }
}
