using System.IO;
using DiskSpaceCleaner.Models.Api;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// Summaries of a folder's largest subfolders and file types, as sent to the AI scan. Inaccessible
/// folders and links are skipped.
/// </summary>
public class FolderExplorationService : IFolderExplorationService
{
    private static readonly EnumerationOptions Direct = new() { IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint };
    private static readonly EnumerationOptions Recursive = new() { IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint, RecurseSubdirectories = true };

    public Task<List<AIDirectoryInfo>> GetTopSubdirectoriesAsync(string path, int maxCount = 5, CancellationToken cancellationToken = default) =>
        GetMultiLevelSubdirectoriesAsync(path, 1, maxCount, cancellationToken);

    /// <summary>
    /// Each level holds at most maxCount folders, largest first; folders at depth below maxDepth get
    /// their own largest subfolders in Subdirectories.
    /// </summary>
    public Task<List<AIDirectoryInfo>> GetMultiLevelSubdirectoriesAsync(string path, int maxDepth = 2, int maxCount = 5, CancellationToken cancellationToken = default) =>
        Task.Run(() => Explore(new DirectoryInfo(path), maxDepth, maxCount, cancellationToken), cancellationToken);

    /// <summary>
    /// Extensions in lower case with their dot; files without one count under "(none)".
    /// </summary>
    public Task<Dictionary<string, int>> GetExtensionSummaryAsync(string path, CancellationToken cancellationToken = default) =>
        Task.Run(() => new DirectoryInfo(path).EnumerateFiles("*", Recursive)
            .Select(f =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return f.Extension.Length > 0 ? f.Extension.ToLowerInvariant() : "(none)";
            })
            .GroupBy(e => e)
            .OrderByDescending(g => g.Count())
            .ToDictionary(g => g.Key, g => g.Count()), cancellationToken);

    private static List<AIDirectoryInfo> Explore(DirectoryInfo parent, int depth, int maxCount, CancellationToken cancellationToken)
    {
        var now = DateTime.Now;
        var largest = parent.EnumerateDirectories("*", Direct)
            .AsParallel()
            .WithCancellation(cancellationToken)
            .Select(d => (Directory: d, Size: Size(d, cancellationToken)))
            .OrderByDescending(d => d.Size)
            .Take(maxCount)
            .ToList();

        return largest.Select(d => new AIDirectoryInfo
        {
            Name = d.Directory.Name,
            Size = d.Size,
            LastModifiedDays = Math.Max(0, (int)(now - d.Directory.LastWriteTime).TotalDays),
            Subdirectories = depth > 1 ? Explore(d.Directory, depth - 1, maxCount, cancellationToken) : null
        }).ToList();
    }

    private static long Size(DirectoryInfo directory, CancellationToken cancellationToken) =>
        directory.EnumerateFiles("*", Recursive).Sum(f =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            return f.Length;
        });
}
