/*
 * Finds folders under a root whose size passes a threshold. ScanAsync first reads active backup
 * records from the hard-link backup service to learn junction sources and migrated destinations,
 * counts descendant directories for progress, then starts the recursive ScanDirectory.
 * ScanDirectory sums file sizes bottom-up into one shared results list and raises ProgressUpdated
 * and FolderFound as it goes. Folders under migrated destinations are left out with their bytes,
 * and junction sources are listed with size zero and not entered. The temp directory is reported
 * whenever it is reached, and gets its own pass afterwards if the main walk did not report it.
 */
using DiskSpaceCleaner.Models;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

namespace DiskSpaceCleaner.Services
{
    public class ScanService : IScanService
    {
        private readonly IFileSystem _fileSystem;
        private readonly ILogger<ScanService> _logger;
        private readonly IHardLinkBackupService _hardLinkBackupService;
        /// <summary>
        /// Both events are raised on the pool thread running the scan, inside the walk, so handlers
        /// run before scanning continues.
        /// </summary>
        public event EventHandler<ScanProgressEventArgs> ProgressUpdated;
        public event EventHandler<FolderInfo> FolderFound;

        public ScanService(IFileSystem fileSystem, ILogger<ScanService> logger, IHardLinkBackupService hardLinkBackupService)
        {
            _fileSystem = fileSystem;
            _logger = logger;
            _hardLinkBackupService = hardLinkBackupService;
        }

        /// <summary>
        /// 检查路径是否位于已迁移的目标路径（或其子路径）下
        /// </summary>
        private bool IsUnderMigratedPath(string path, HashSet<string> migratedDestinations)
        {
            // A null or empty destination set excludes nothing.
            if (migratedDestinations == null || migratedDestinations.Count == 0)
                return false;

            // Both sides are made absolute and stripped of trailing separators, so a destination
            // with and without a final separator compares the same. The prefix test then appends
            // one separator: with destination D:\Moved, the path D:\Moved\a matches but D:\MovedX
            // does not.
            var normalizedPath = _fileSystem.Path.GetFullPath(path).TrimEnd(_fileSystem.Path.DirectorySeparatorChar, _fileSystem.Path.AltDirectorySeparatorChar);
            
            foreach (var migratedDest in migratedDestinations)
            {
                var normalizedDest = _fileSystem.Path.GetFullPath(migratedDest).TrimEnd(_fileSystem.Path.DirectorySeparatorChar, _fileSystem.Path.AltDirectorySeparatorChar);
                
                // 如果路径与迁移目标路径完全匹配，或者路径是迁移目标路径的子路径
                if (normalizedPath.Equals(normalizedDest, StringComparison.OrdinalIgnoreCase))
                    return true;
                
                // 检查是否是子路径（路径以迁移目标路径 + 分隔符 开头）
                if (normalizedPath.StartsWith(normalizedDest + _fileSystem.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            
            return false;
        }

        public Task<List<FolderInfo>> ScanAsync(string rootPath, long minSizeThreshold, CancellationToken cancellationToken)
        {
            // The whole scan, including the synchronous recursive walk, runs on a pool thread. The
            // token given to Task.Run only stops it from starting; later cancellation is handled
            // inside ScanDirectory.
            return Task.Run(async () =>
            {
                var results = new List<FolderInfo>();
                // Starts empty so that a failed enumeration below leaves a progress total of zero.
                var allDirectories = new List<string>();
                // GetTempPath ends with a separator; the enumerated paths it is compared with do not.
                var tempPath = _fileSystem.Path.TrimEndingDirectorySeparator(_fileSystem.Path.GetFullPath(_fileSystem.Path.GetTempPath()));
                var junctionPoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // 存储Junction点
                var migratedDestinations = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // 存储已迁移的目标路径

                try
                {
                    // Only records with Status "Active" fill the two sets. If loading them throws,
                    // the scan continues with both sets empty, so nothing is marked as a junction
                    // and no migrated folder is skipped.
                    var backups = await _hardLinkBackupService.GetAllBackupsAsync();
                    
                    foreach (var backup in backups.Where(b => b.Status == "Active"))
                    {
                        junctionPoints.Add(backup.SourcePath);
                        migratedDestinations.Add(backup.DestinationPath);
                        System.Diagnostics.Debug.WriteLine($"[ScanService] Junction: {backup.SourcePath} -> Destination: {backup.DestinationPath}");
                    }
                    
                    _logger.LogInformation("[ScanService] 找到 {Count} 个活动的Junction点和 {DestCount} 个已迁移目标路径", junctionPoints.Count, migratedDestinations.Count);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[ScanService] 无法获取备份记录，将跳过Junction点检查");
                }

                try
                {
                    // This full recursive listing only supplies the progress total; the walk below
                    // enumerates again, level by level.
                    allDirectories = _fileSystem.Directory.GetDirectories(rootPath, "*", System.IO.SearchOption.AllDirectories).ToList();
                    
                    // 过滤掉已迁移目标路径及其子路径下的目录
                    if (migratedDestinations.Count > 0)
                    {
                        var originalCount = allDirectories.Count;
                        // Migrated folders are dropped here too, because the walk skips them and
                        // the total should match what it visits.
                        allDirectories = allDirectories.Where(dir => !IsUnderMigratedPath(dir, migratedDestinations)).ToList();
                        var filteredCount = originalCount - allDirectories.Count;
                        if (filteredCount > 0)
                        {
                             _logger.LogInformation("[ScanService] 已过滤 {Count} 个已迁移目标路径下的目录", filteredCount);
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    _logger.LogWarning(ex, "Access denied to root path {RootPath} during initial directory enumeration.", rootPath);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "An error occurred during initial directory enumeration of {RootPath}.", rootPath);
                }

                // The walk also counts the root itself, so the scanned count can end one above
                // this total.
                var totalDirectories = allDirectories.Count;
                var scannedDirectories = 0;

                ScanDirectory(rootPath, results, minSizeThreshold, cancellationToken, allDirectories, ref scannedDirectories, totalDirectories, tempPath, junctionPoints, migratedDestinations);

                // A second pass runs when the main walk did not report the temp directory but the
                // temp path text begins with rootPath, for example when an ancestor was a junction
                // or could not be read.
                if (!results.Any(r => _fileSystem.Path.GetFullPath(r.Path).Equals(tempPath, StringComparison.OrdinalIgnoreCase))
                    && tempPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    var tempScanned = 0;
                    // With threshold 0, every folder the nested walk reaches passes both tests, so
                    // it raises FolderFound for each of them. Its throwaway list keeps those
                    // entries out of results, and its progress events report a total of 0.
                    var (tempTotalSize, _) = ScanDirectory(tempPath, new List<FolderInfo>(), 0, cancellationToken, new List<string>(), ref tempScanned, 0, tempPath, junctionPoints, migratedDestinations);
                    
                    // The temp entry is added only when it holds bytes, and no FolderFound is
                    // raised for it from here.
                    if (tempTotalSize > 0)
                    {
                        results.Add(new FolderInfo { Path = tempPath, Size = tempTotalSize });
                    }
                }

                return results;
            }, cancellationToken);
        }

        /// <summary>
        /// Returns the folder's total bytes and how many of them are already claimed by reported
        /// folders at or below it. A folder is reported only when its total and its unclaimed bytes
        /// both reach the threshold, and reporting claims its whole total. With threshold 100, a
        /// child of 150 returns (150, 150); its parent with 30 bytes of its own files totals 180
        /// with 30 unclaimed, is not reported, and returns (180, 150).
        /// </summary>
        private (long TotalSize, long ClaimedSize) ScanDirectory(string path, List<FolderInfo> results, long minSizeThreshold, CancellationToken cancellationToken, List<string> allDirectories, ref int scannedDirectories, int totalDirectories, string tempPath, HashSet<string> junctionPoints = null, HashSet<string> migratedDestinations = null)
        {
            // A token cancelled at entry adds nothing to the parent's sizes.
            if (cancellationToken.IsCancellationRequested)
            {
                return (0, 0);
            }

            long currentTotalSize = 0;
            long claimedSize = 0;

            // The counter is passed by ref, so one count runs across the whole recursion.
            scannedDirectories++;
            ProgressUpdated?.Invoke(this, new ScanProgressEventArgs
            {
                CurrentDirectory = path,
                ScannedDirectories = scannedDirectories,
                TotalDirectories = totalDirectories
            });

            try
            {
                foreach (var file in _fileSystem.Directory.EnumerateFiles(path))
                {
                    // Cancellation thrown here or in the loop below is caught by the general
                    // handler at the end, so the method logs it and still returns the sizes summed
                    // so far.
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // A file whose length cannot be read is logged and left out of the sum.
                        currentTotalSize += _fileSystem.FileInfo.New(file).Length;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Could not get size of file {File}", file);
                    }
                }

                foreach (var dir in _fileSystem.Directory.EnumerateDirectories(path))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // The full path is used for the junction lookup and the duplicate check.
                    var normalizedDirPath = _fileSystem.Path.GetFullPath(dir);
                    
                    // 检查是否已被迁移到外部磁盘（作为目标路径或其子路径）
                    // 已迁移的路径下的所有大文件都不应该再被扫描
                    if (IsUnderMigratedPath(dir, migratedDestinations))
                    {
                        _logger.LogInformation("[ScanService] 跳过已迁移的目标路径或其子路径: {Path}", dir);
                        System.Diagnostics.Debug.WriteLine($"[ScanService] 跳过已迁移路径: {dir}");
                        // A skipped folder also contributes no bytes to this folder's total.
                        continue;
                    }
                    
                    // 检查是否是Junction点（符号链接）
                    bool isJunction = junctionPoints?.Contains(normalizedDirPath) == true;
                    
                    // A junction is listed at most once and adds no bytes or claim to its parent.
                    if (isJunction)
                    {
                        // 记录为Junction点，大小为0但在结果中标记（方便用户查看已迁移项目）
                        var folderInfo = new FolderInfo
                        {
                            Path = dir,
                            Size = 0,
                            IsJunctionPoint = true,
                            FileCount = 0,
                            FolderCount = 0
                        };
                        
                        if (!results.Any(f => _fileSystem.Path.GetFullPath(f.Path).Equals(normalizedDirPath, StringComparison.OrdinalIgnoreCase)))
                        {
                            results.Add(folderInfo);
                            FolderFound?.Invoke(this, folderInfo);
                            _logger.LogInformation("[ScanService] 发现Junction点: {Path}", dir);
                        }
                        
                        // Junction点不再深入扫描
                        continue;
                    }
                    
                    // Recursion depth follows directory depth, and each child's bytes and claims
                    // roll up into this folder.
                    var (subDirTotalSize, subDirClaimedSize) = ScanDirectory(dir, results, minSizeThreshold, cancellationToken, allDirectories, ref scannedDirectories, totalDirectories, tempPath, junctionPoints, migratedDestinations);
                    currentTotalSize += subDirTotalSize;
                    claimedSize += subDirClaimedSize;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Files and subfolders summed before the error stay in the totals that are
                // returned.
                _logger.LogWarning("Access denied to directory {Path}", path);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while scanning directory {Path}", path);
            }

            // These are the bytes not yet attributed to any reported descendant.
            var unclaimedSize = currentTotalSize - claimedSize;
            
            // 检查当前规范化路径
            var normalizedPath = _fileSystem.Path.GetFullPath(path);
            
            // The temp directory is reported whenever it is reached, whatever its size, even zero.
            if (normalizedPath.Equals(tempPath, StringComparison.OrdinalIgnoreCase) || (currentTotalSize >= minSizeThreshold && unclaimedSize >= minSizeThreshold))
            {
                // Keeps at most one entry per full path.
                if (!results.Any(f => _fileSystem.Path.GetFullPath(f.Path).Equals(normalizedPath, StringComparison.OrdinalIgnoreCase)))
                {
                    var folderInfo = new FolderInfo { Path = path, Size = currentTotalSize };
                    results.Add(folderInfo);
                    FolderFound?.Invoke(this, folderInfo);
                }
                // Reporting claims the full total, so ancestors need another full threshold of
                // unclaimed bytes to be reported.
                return (currentTotalSize, currentTotalSize);
            }

            return (currentTotalSize, claimedSize);
        }
    }
}
