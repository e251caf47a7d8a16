namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// 激活请求
    /// </summary>
    public class ActivationRequest
    {
        /// <summary>
        /// 激活密钥
        /// </summary>
        public string ActivationKey { get; set; } = string.Empty;

        /// <summary>
        /// 硬件标识符
        /// </summary>
        public string HardwareId { get; set; } = string.Empty;

        /// <summary>
        /// 硬件指纹（可选）
        /// </summary>
        public HardwareFingerprint? HardwareFingerprint { get; set; }
    }
}
