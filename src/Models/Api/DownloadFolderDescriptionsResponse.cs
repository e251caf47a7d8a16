using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 文件夹说明下载响应（简化版）
    /// </summary>
    public class DownloadFolderDescriptionsResponse
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// 说明列表
        /// </summary>
        public List<FolderDescriptionDto> Descriptions { get; set; } = new List<FolderDescriptionDto>();
    }
}
