namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Risk level of an operation.
    /// </summary>
    public enum RiskLevel
    {
        /// <summary>
        /// Ordered by severity, so numeric comparison ranks risk.
        /// </summary>
        Safe = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4
    }
}
