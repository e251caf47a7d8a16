namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// 硬件指纹数据结构
    /// 用于在线激活时的硬件绑定验证
    /// </summary>
    public class HardwareFingerprint
    {
        /// <summary>
        /// 指纹数据版本
        /// </summary>
        public int FingerprintVersion { get; set; } = 1;

        /// <summary>
        /// 主板序列号
        /// </summary>
        public string MotherboardSerial { get; set; } = string.Empty;

        /// <summary>
        /// CPU ID
        /// </summary>
        public string CpuId { get; set; } = string.Empty;

        /// <summary>
        /// 系统盘序列号
        /// </summary>
        public string SystemDiskSerial { get; set; } = string.Empty;

        /// <summary>
        /// MAC地址列表（物理网卡）
        /// </summary>
        public List<string> MacAddresses { get; set; } = new List<string>();

        /// <summary>
        /// Machine GUID（注册表中的唯一标识）
        /// </summary>
        public string MachineGuid { get; set; } = string.Empty;

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; } = string.Empty;

        /// <summary>
        /// 指纹摘要
        /// </summary>
        public string SummaryHash { get; set; } = string.Empty;
    }
}
