using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 下载数据库更新请求
    /// </summary>
    public class DownloadDbUpdateRequest
    {
        /// <summary>
        /// 当前数据库版本（0表示初始化请求）
        /// </summary>
        public int CurrentVersion { get; set; }
    }
}
