namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Junction point validation result
    /// 联接点验证结果
    /// </summary>
    public class JunctionValidationResult
    {
        /// <summary>
        /// TargetExists and TargetPath describe the link target and are meaningful only when
        /// IsValidJunction is true.
        /// </summary>
        public bool IsValidJunction { get; set; }
        public bool TargetExists { get; set; }
        public string? TargetPath { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
