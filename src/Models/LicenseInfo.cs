namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// 激活信息数据结构
    /// 用于在线激活后保存本地的激活信息
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// 激活密钥
        /// </summary>
        public string LicenseKey { get; set; } = string.Empty;

        /// <summary>
        /// 硬件指纹摘要（用于绑定验证）
        /// </summary>
        public string HardwareFingerprintHash { get; set; } = string.Empty;

        /// <summary>
        /// 过期时间（UTC）
        /// null 表示永久有效
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// 激活时间（UTC）
        /// </summary>
        public DateTime ActivatedAt { get; set; }

        /// <summary>
        /// 最后验证时间（UTC）
        /// </summary>
        public DateTime? LastValidated { get; set; }

        /// <summary>
        /// 状态：Active/Expired/Revoked
        /// </summary>
        public string Status { get; set; } = "Active";
    }
}
