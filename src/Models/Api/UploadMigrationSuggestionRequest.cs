using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 上传迁移建议请求
    /// </summary>
    public class UploadMigrationSuggestionRequest
    {
        /// <summary>
        /// 迁移建议列表
        /// </summary>
        public List<MigrationSuggestionDto> Suggestions { get; set; } = new List<MigrationSuggestionDto>();
    }
}
