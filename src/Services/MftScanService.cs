using System.Diagnostics;
using System.IO;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Ntfs;
using DiskSpaceCleaner.Resources.Localization;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// NTFS 主文件表 (MFT) 扫描服务 - 使用 DiskSpaceCleaner.Ntfs 原生库实现
    /// 性能优越，但需要管理员权限
    /// </summary>
    public class MftScanService : IScanService
    {
        private readonly IHardLinkBackupService _hardLinkBackupService;

        public event EventHandler<ScanProgressEventArgs>? ProgressUpdated;
        public event EventHandler<FolderInfo>? FolderFound;

        public MftScanService(IHardLinkBackupService hardLinkBackupService)
        {
            _hardLinkBackupService = hardLinkBackupService;
        }

        /// <summary>
        /// 检查路径是否在已迁移的路径下（即已经是 junction 指向的目标）
        /// </summary>
        private bool IsUnderMigratedPath(string path, HashSet<string> migratedDestinations)
        {
            if (migratedDestinations == null || migratedDestinations.Count == 0)
                return false;

            string normalizedPath = Path.GetFullPath(path).TrimEnd('\\', '/');

            foreach (string migratedDest in migratedDestinations)
            {
                string normalizedDest = Path.GetFullPath(migratedDest).TrimEnd('\\', '/');
                
                // 检查是否完全匹配
                if (normalizedPath.Equals(normalizedDest, StringComparison.OrdinalIgnoreCase))
                    return true;
                
                // 检查是否是子目录
                if (normalizedPath.StartsWith(normalizedDest + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public async Task<List<FolderInfo>> ScanAsync(string drive, long minSizeThreshold, CancellationToken cancellationToken)
        {
            var foundFolders = new List<FolderInfo>();

            return await Task.Run(async () =>
            {
                // 读取已迁移的 junction 信息（包含源路径和目标路径）
                HashSet<string> junctionPaths = new(StringComparer.OrdinalIgnoreCase);
                HashSet<string> migratedDestinations = new(StringComparer.OrdinalIgnoreCase); // 已迁移的目标路径
                try
                {
                    var activeBackups = (await _hardLinkBackupService.GetAllBackupsAsync())
                        .Where(b => b.Status == "Active").ToList();
                    foreach (var backup in activeBackups)
                    {
                        junctionPaths.Add(backup.SourcePath);
                        migratedDestinations.Add(backup.DestinationPath);
                        Debug.WriteLine($"[MftScan] Junction: {backup.SourcePath} -> Destination: {backup.DestinationPath}");
                    }
                    OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_FoundJunctions", junctionPaths.Count));
                }
                catch (Exception ex)
                {
                    OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_JunctionLoadWarning", ex.Message));
                }

                var driveInfo = new DriveInfo(drive);
                if (!driveInfo.IsReady || driveInfo.DriveFormat != "NTFS")
                {
                    OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_DriveNotReady"));
                    return foundFolders;
                }

                Debug.WriteLine($"[MftScan] Drive parameter: '{drive}'");
                Debug.WriteLine($"[MftScan] DriveInfo.Name: '{driveInfo.Name}'");
                Debug.WriteLine($"[MftScan] DriveInfo.RootDirectory: '{driveInfo.RootDirectory}'");

                OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_InitializingMFT"));

                // 使用 DiskSpaceCleaner.Ntfs 原生库读取 MFT (Minimal 模式)
                var sw = Stopwatch.StartNew();
                var ntfsReader = new NtfsReader(driveInfo, RetrieveMode.Minimal);
                List<INode> nodes = ntfsReader.GetNodes(driveInfo.Name);
                sw.Stop();
                
                OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_MFTReadComplete", sw.ElapsedMilliseconds, nodes.Count));

                // 使用 DriveInfo.RootDirectory.FullName 获取准确的驱动器根路径
                string driveRoot = driveInfo.RootDirectory.FullName.TrimEnd('\\', '/');
                var filteredNodes = nodes.Where(n =>
                {
                    if (string.IsNullOrEmpty(n.FullName)) return false;

                    string path = n.FullName.TrimEnd('\\', '/');
                    if (!path.StartsWith(driveRoot, StringComparison.OrdinalIgnoreCase)) return false;

                    // 检查文件名而不是路径末尾
                    string fileName = Path.GetFileName(path);
                    if (!string.IsNullOrEmpty(fileName) && fileName.StartsWith("$")) return false;

                    return true;
                }).ToList();

                Debug.WriteLine($"[MftScan] Total nodes from MFT: {nodes.Count:N0}");
                Debug.WriteLine($"[MftScan] Filtered nodes for drive '{driveRoot}': {filteredNodes.Count:N0}");

                var sampleNodes = filteredNodes.Take(10).ToList();
                Debug.WriteLine($"[MftScan] Sample node paths:");
                foreach (var sample in sampleNodes)
                {
                    Debug.WriteLine($"  - {sample.FullName} (Size: {sample.Size:N0}, Attrs: {sample.Attributes})");
                }

                nodes = filteredNodes;

                var folderData = new Dictionary<uint, (
                    string path,
                    ulong totalSize,
                    uint parentIndex,
                    List<uint> children,
                    long totalFileCount,
                    long folderCount,
                    bool isRoot
                )>();

                var fileSizes = new Dictionary<uint, ulong>();
                var fileCountPerFolder = new Dictionary<uint, long>();
                var hardLinkIndices = new HashSet<uint>();

                int directoryCount = 0;
                int fileCount = 0;
                int skippedFiles = 0;
                int hardLinkSkippedFiles = 0;
                ulong totalFileSize = 0;

                var rootNode = nodes.FirstOrDefault(n =>
                    n.ParentNodeIndex == 5 &&
                    (n.Attributes & Attributes.Directory) != 0 &&
                    n.FullName == drive);

                uint rootIndex = rootNode?.NodeIndex ?? 5;

                if (rootNode != null)
                {
                    folderData[rootIndex] = (rootNode.FullName, 0, 0, new List<uint>(), 0, 0, true);
                }
                else
                {
                    folderData[rootIndex] = (drive, 0, 0, new List<uint>(), 0, 0, true);
                }

                foreach (var node in nodes)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_ScanCancelled"));
                        return foundFolders;
                    }

                    if ((node.Attributes & Attributes.Directory) != 0)
                    {
                        if (!folderData.ContainsKey(node.NodeIndex))
                        {
                            folderData[node.NodeIndex] = (
                                node.FullName,
                                0,
                                node.ParentNodeIndex,
                                new List<uint>(),
                                0,
                                0,
                                node.ParentNodeIndex == rootIndex
                            );
                            directoryCount++;
                        }
                    }
                }

                foreach (var node in nodes)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_ScanCancelled"));
                        return foundFolders;
                    }

                    if ((node.Attributes & Attributes.Directory) == 0)
                    {
                        if (hardLinkIndices.Contains(node.NodeIndex))
                        {
                            hardLinkSkippedFiles++;
                            continue;
                        }

                        if (node.ParentNodeIndex > 0 && folderData.ContainsKey(node.ParentNodeIndex))
                        {
                            if (!fileSizes.ContainsKey(node.ParentNodeIndex)) fileSizes[node.ParentNodeIndex] = 0;
                            if (!fileCountPerFolder.ContainsKey(node.ParentNodeIndex)) fileCountPerFolder[node.ParentNodeIndex] = 0;

                            fileSizes[node.ParentNodeIndex] += node.Size;
                            fileCountPerFolder[node.ParentNodeIndex]++;
                            totalFileSize += node.Size;
                            fileCount++;
                            hardLinkIndices.Add(node.NodeIndex);
                        }
                        else
                        {
                            skippedFiles++;
                        }
                    }
                }

                var folderEntries = folderData.ToList();
                foreach (var kvp in folderEntries)
                {
                    if (kvp.Value.parentIndex > 0 && folderData.ContainsKey(kvp.Value.parentIndex))
                    {
                        folderData[kvp.Value.parentIndex].children.Add(kvp.Key);
                    }
                }

                OnProgressUpdated(LocalizationManager.Instance.GetString("MftScan_CalculatingFolderSizes"));
                var calculatedFolders = new Dictionary<uint, (ulong totalSize, long fileCount, long folderCount)>();

                foreach (var folderId in folderData.Keys.ToList())
                {
                    CalculateFolderSizeAndCounts(folderId, folderData, fileSizes, fileCountPerFolder, calculatedFolders, new HashSet<uint>());
                }

                ulong usedSize = (ulong)(driveInfo.TotalSize - driveInfo.AvailableFreeSpace);
                ulong scannedTotalSize = 0;
                if (calculatedFolders.TryGetValue(rootIndex, out var rootSize))
                {
                    scannedTotalSize = rootSize.totalSize;
                }

                double diskUsagePercent = driveInfo.TotalSize > 0
                    ? (double)usedSize / driveInfo.TotalSize * 100
                    : 0;

                Debug.WriteLine($"[MftScan] Actual Scanned Size (from root): {scannedTotalSize:N0} bytes ({FormatSize((long)scannedTotalSize)})");
                Debug.WriteLine($"[MftScan] Total File Size (raw sum): {totalFileSize:N0} bytes ({FormatSize((long)totalFileSize)})");
                Debug.WriteLine($"[MftScan] Drive Used Space: {usedSize:N0} bytes ({FormatSize((long)usedSize)})");
                Debug.WriteLine($"[MftScan] Drive Total Size: {driveInfo.TotalSize:N0} bytes ({FormatSize(driveInfo.TotalSize)})");
                Debug.WriteLine($"[MftScan] Drive Free Space: {driveInfo.AvailableFreeSpace:N0} bytes ({FormatSize(driveInfo.AvailableFreeSpace)})");
                Debug.WriteLine($"[MftScan] Disk Usage Percentage: {diskUsagePercent:F1}%");
                Debug.WriteLine($"[MftScan] Scan Coverage: {(usedSize > 0 ? (double)scannedTotalSize / usedSize * 100 : 0):F1}%");

                Debug.WriteLine($"[MftScan] Processed Files: {fileCount:N0}, Hard Links Skipped: {hardLinkSkippedFiles:N0}");
                var topFiles = nodes.Where(n => (n.Attributes & Attributes.Directory) == 0)
                    .OrderByDescending(n => n.Size)
                    .Take(10)
                    .ToList();
                Debug.WriteLine($"[MftScan] Top 10 largest files:");
                foreach (var f in topFiles)
                {
                    Debug.WriteLine($"  - {f.FullName}: {FormatSize((long)f.Size)}");
                }

                string diskUsageText = diskUsagePercent > 100 || diskUsagePercent < 0
                    ? "N/A"
                    : diskUsagePercent.ToString("F1");
                string summary = LocalizationManager.Instance.GetString("MftScan_ProcessingSummary",
                    directoryCount, fileCount,
                    FormatSize((long)usedSize),
                    FormatSize(driveInfo.TotalSize),
                    diskUsageText);

                foreach (var folderEntry in calculatedFolders)
                {
                    if (cancellationToken.IsCancellationRequested) break;
                    if (!folderData.ContainsKey(folderEntry.Key)) continue;
                    if (folderEntry.Key == rootIndex) continue;

                    string folderPath = folderData[folderEntry.Key].path;
                    
                    // 跳过已迁移的目录（即 junction 的目标路径）
                    if (IsUnderMigratedPath(folderPath, migratedDestinations))
                    {
                        Debug.WriteLine($"[MftScan] 跳过已迁移路径: {folderPath}");
                        continue;
                    }
                    
                    bool isJunction = junctionPaths.Contains(folderPath);
                    if (folderEntry.Value.totalSize > (ulong)minSizeThreshold || isJunction)
                    {
                        var folderInfo = new FolderInfo
                        {
                            Path = folderPath,
                            Size = (long)(isJunction ? 0 : folderEntry.Value.totalSize),
                            FileCount = isJunction ? 0 : folderEntry.Value.fileCount,
                            FolderCount = isJunction ? 0 : folderEntry.Value.folderCount,
                            IsSelected = false,
                            IsJunctionPoint = isJunction
                        };

                        FolderFound?.Invoke(this, folderInfo);
                        foundFolders.Add(folderInfo);
                    }
                }

                OnProgressUpdated(summary);

                return foundFolders;
            }, cancellationToken);
        }

        private (ulong totalSize, long fileCount, long folderCount) CalculateFolderSizeAndCounts(
            uint folderId,
            Dictionary<uint, (string path, ulong totalSize, uint parentIndex, List<uint> children, long totalFileCount, long folderCount, bool isRoot)> folderData,
            Dictionary<uint, ulong> fileSizes,
            Dictionary<uint, long> fileCountPerFolder,
            Dictionary<uint, (ulong totalSize, long fileCount, long folderCount)> calculatedFolders,
            HashSet<uint> path)
        {
            if (path.Contains(folderId))
            {
                return (0, 0, 0);
            }

            if (calculatedFolders.ContainsKey(folderId))
            {
                return calculatedFolders[folderId];
            }

            path.Add(folderId);

            ulong currentSize = fileSizes.TryGetValue(folderId, out ulong size) ? size : 0;
            long currentFileCount = fileCountPerFolder.TryGetValue(folderId, out long fc) ? fc : 0;
            long folderCount = 0;

            if (folderData.TryGetValue(folderId, out var data))
            {
                folderCount = data.children.Count;

                foreach (var childId in data.children)
                {
                    var childResult = CalculateFolderSizeAndCounts(childId, folderData, fileSizes, fileCountPerFolder, calculatedFolders, path);
                    currentSize += childResult.totalSize;
                    currentFileCount += childResult.fileCount;
                    folderCount += childResult.folderCount;
                }
            }

            path.Remove(folderId);

            var result = (currentSize, currentFileCount, folderCount);
            calculatedFolders[folderId] = result;

            return result;
        }

        private void OnProgressUpdated(string status)
        {
            ProgressUpdated?.Invoke(this, new ScanProgressEventArgs { CurrentDirectory = status });
        }

        private string FormatSize(long size)
        {
            if (size < 0) return "N/A";
            if (size == 0) return "0 B";
            string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            int order = Convert.ToInt32(Math.Floor(Math.Log(size, 1024)));
            double formattedSize = Math.Round(size / Math.Pow(1024, order), 2);
            return $"{formattedSize} {sizes[order]}";
        }
    }
}
