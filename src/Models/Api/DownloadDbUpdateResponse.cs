using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 下载数据库更新响应
    /// </summary>
    public class DownloadDbUpdateResponse : ApiResponse
    {
        /// <summary>
        /// 最新数据库版本
        /// </summary>
        public int LatestVersion { get; set; }

        /// <summary>
        /// 更新数据列表
        /// </summary>
        public List<FolderSafetyInfo> Updates { get; set; } = new List<FolderSafetyInfo>();
    }
}
