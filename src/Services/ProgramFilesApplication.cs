namespace DiskSpaceCleaner.Services;

/// <summary>
/// A top-level folder of an application location and its total size.
/// </summary>
public class ProgramFilesApplication
{
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }

    /// <summary>
    /// ProgramFiles, ProgramFilesX86, AppDataLocal, AppDataLocalLow or AppDataRoaming.
    /// </summary>
    public string SourceType { get; set; } = string.Empty;
}
