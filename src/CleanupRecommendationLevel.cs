/// <summary>
/// Recommendation level for cleaning up a folder.
/// </summary>
public enum CleanupRecommendationLevel
{
    /// <summary>
    /// Zero default means an unset value reads as Unknown.
    /// </summary>
    Unknown = 0,
    Safe = 1,
    Caution = 2,
    Dangerous = 3
}
