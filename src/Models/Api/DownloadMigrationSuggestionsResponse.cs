using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 下载迁移建议响应
    /// </summary>
    public class DownloadMigrationSuggestionsResponse
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 迁移建议列表
        /// </summary>
        public List<MigrationSuggestionDto> Suggestions { get; set; } = new List<MigrationSuggestionDto>();
    }
}
