using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 上传文件夹说明请求
    /// </summary>
    public class UploadFolderDescriptionRequest
    {
        /// <summary>
        /// 说明列表
        /// </summary>
        public List<FolderDescriptionDto> Descriptions { get; set; } = new List<FolderDescriptionDto>();
    }

    /// <summary>
    /// 文件夹说明 DTO
    /// </summary>
    public class FolderDescriptionDto
    {
        /// <summary>
        /// 路径模式
        /// </summary>
        public string PathPattern { get; set; } = string.Empty;

        /// <summary>
        /// 英文描述
        /// </summary>
        public string? EnDescription { get; set; }

        /// <summary>
        /// 中文描述
        /// </summary>
        public string? ZhDescription { get; set; }

        /// <summary>
        /// 德文描述
        /// </summary>
        public string? DeDescription { get; set; }

        /// <summary>
        /// 俄文描述
        /// </summary>
        public string? RuDescription { get; set; }

        /// <summary>
        /// 日文描述
        /// </summary>
        public string? JaDescription { get; set; }

        /// <summary>
        /// 法文描述
        /// </summary>
        public string? FrDescription { get; set; }

        /// <summary>
        /// 西班牙文描述
        /// </summary>
        public string? EsDescription { get; set; }

        /// <summary>
        /// 描述（默认英文）
        /// </summary>
        [Obsolete("Use language-specific description fields instead")]
        public string? Description { get; set; }

        /// <summary>
        /// 清理建议
        /// </summary>
        public string? CleanupRecommendation { get; set; }

        /// <summary>
        /// 文件夹标签
        /// </summary>
        public string? Tag { get; set; }

        /// <summary>
        /// 是否来自 AI
        /// </summary>
        public bool IsFromAI { get; set; }

        /// <summary>
        /// 迁移推荐理由
        /// </summary>
        public string? MigrationReason { get; set; }

        /// <summary>
        /// 是否推荐迁移
        /// </summary>
        public bool Recommended { get; set; }
    }
}
