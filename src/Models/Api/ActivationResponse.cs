namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 激活响应
    /// </summary>
    public class ActivationResponse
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
        /// 过期时间
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// 状态：Active/Expired/Revoked
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// 指纹匹配度（0-1，用于硬件变更容错）
        /// </summary>
        public double? MatchScore { get; set; }
    }
}
