namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Safety level of a folder.
    /// </summary>
    public enum SafetyLevel
    {
        /// <summary>
        /// Unknown is the highest value, so numeric comparison does not rank severity here.
        /// </summary>
        Safe = 0,
        Warning = 1,
        Dangerous = 2,
        Unknown = 3
    }
}
