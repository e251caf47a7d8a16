/*
 * Declares an asynchronous disk scan that returns a list of folders, with events for progress
 * updates and for each folder found.
 */
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Services;

/// <summary>
/// 掃描服務介面，提供磁碟掃描功能
/// </summary>
public interface IScanService
{
    event EventHandler<ScanProgressEventArgs>? ProgressUpdated;
    event EventHandler<FolderInfo>? FolderFound;
    Task<List<FolderInfo>> ScanAsync(string rootPath, long minSizeThreshold, CancellationToken cancellationToken);
}
