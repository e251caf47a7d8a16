using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 上报新文件夹名称请求
    /// </summary>
    public class UploadFolderNamesRequest
    {
        /// <summary>
        /// 未知文件夹名称列表
        /// </summary>
        public List<string> FolderNames { get; set; } = new List<string>();
    }
}
