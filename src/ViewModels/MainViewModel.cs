using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DiskSpaceCleaner.Data.Entities;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Models.Api;
using DiskSpaceCleaner.Services;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// The main window's state and work: scan, folder tree, content list, delete and move, AI Scan
    /// and AI Migration. This part uses no WPF type; the commands that ask the user are in
    /// MainViewModel.Windows.cs.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// An AI Scan sends at most this many requests, the first one included.
        /// </summary>
        private const int MaxAIRequests = 5;

        private static readonly EnumerationOptions AllFiles = new()
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint
        };

        private readonly ScanService _scanService;
        private readonly MftScanService _mftScanService;
        private readonly AppSettings _settings;
        private readonly IFolderDescriptionService _folderDescriptionService;
        private readonly IMigrationSuggestionService _migrationSuggestionService;
        private readonly IFileOperationService _fileOperationService;
        private readonly IHardLinkBackupService _hardLinkBackupService;
        private readonly IFolderExplorationService _folderExplorationService;
        private readonly IAIAnalysisService _aiAnalysisService;
        private readonly IPathMatchingService _pathMatchingService;
        private readonly IProgramFilesScanService _programFilesScanService;
        private readonly IHardwareService _hardwareService;
        private readonly IApiClient _apiClient;
        private readonly SynchronizationContext? _uiContext;

        private CancellationTokenSource _cts = new();
        private CancellationTokenSource? _contentCts;
        private string? _pendingProgress;
        private int _foundCount;

        [ObservableProperty]
        private string _scanPath = SystemDrive + Path.DirectorySeparatorChar;

        [ObservableProperty]
        private string _progressText = string.Empty;

        [ObservableProperty]
        private string _statusMessage = string.Empty;

        /// <summary>
        /// The tree's sort column ("Name", "Size", "Percentage", "FileCount" or "Tag") and
        /// direction; a new scan is shown largest first.
        /// </summary>
        [ObservableProperty]
        private string _sortColumn = "Size";

        [ObservableProperty]
        private bool _sortAscending;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SelectedFolderPath))]
        private FolderInfo? _selectedFolder;

        public ObservableCollection<FolderInfo> ScannedFolders { get; } = new();
        public ObservableCollection<FolderContentItem> FolderContentItems { get; } = new();
        public IList? SelectedContentItems { get; set; }
        public string? SelectedFolderPath => SelectedFolder?.Path;

        /// <summary>
        /// The system drive as "C:"; AI Migration asks whether it is an SSD and offers the other
        /// drives as targets.
        /// </summary>
        public static string SystemDrive => Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";

        public MainViewModel(
            ScanService scanService,
            MftScanService mftScanService,
            AppSettings settings,
            IFolderDescriptionService folderDescriptionService,
            IMigrationSuggestionService migrationSuggestionService,
            IFileOperationService fileOperationService,
            IHardLinkBackupService hardLinkBackupService,
            IFolderExplorationService folderExplorationService,
            IAIAnalysisService aiAnalysisService,
            IPathMatchingService pathMatchingService,
            IProgramFilesScanService programFilesScanService,
            IHardwareService hardwareService,
            IApiClient apiClient)
        {
            _scanService = scanService;
            _mftScanService = mftScanService;
            _settings = settings;
            _folderDescriptionService = folderDescriptionService;
            _migrationSuggestionService = migrationSuggestionService;
            _fileOperationService = fileOperationService;
            _hardLinkBackupService = hardLinkBackupService;
            _folderExplorationService = folderExplorationService;
            _aiAnalysisService = aiAnalysisService;
            _pathMatchingService = pathMatchingService;
            _programFilesScanService = programFilesScanService;
            _hardwareService = hardwareService;
            _apiClient = apiClient;
            // Events of the scanners and of the file operations come from worker threads; their
            // updates are posted to the thread that made this view model.
            _uiContext = SynchronizationContext.Current;
            _fileOperationService.ProgressUpdated += (_, e) => ReportProgress($"{e.Completed}/{e.Total}: {e.CurrentPath}");
        }

        [RelayCommand]
        private void SelectFolderForChart(FolderInfo folder) => SelectedFolder = folder;

        [RelayCommand]
        private void Cancel() => _cts.Cancel();

        /// <summary>
        /// Scans ScanPath: through the MFT when the path is the root of an NTFS drive and the
        /// process is elevated, else folder by folder. The result becomes the tree.
        /// </summary>
        [RelayCommand]
        public Task ScanAsync() => RunAsync("Scan", async token =>
        {
            var drive = Environment.IsPrivilegedProcess ? NtfsDriveRoot(ScanPath) : null;
            IScanService scanner = drive != null ? _mftScanService : _scanService;
            _foundCount = 0;
            scanner.ProgressUpdated += OnScanProgress;
            scanner.FolderFound += OnFolderFound;
            try
            {
                var folders = await scanner.ScanAsync(drive ?? ScanPath, _settings.MinFolderSizeThreshold, token);
                BuildTree(folders);
                StatusMessage = "Looking up folder descriptions...";
                await AnnotateFoldersAsync(token);
                StatusMessage = $"Scan finished: {folders.Count} folders";
            }
            finally
            {
                scanner.ProgressUpdated -= OnScanProgress;
                scanner.FolderFound -= OnFolderFound;
            }
        });

        /// <summary>
        /// Puts each scanned folder under its nearest reported ancestor. Percentages are of the
        /// top-level folders' total size.
        /// </summary>
        public void BuildTree(IEnumerable<FolderInfo> folders)
        {
            var byPath = new Dictionary<string, FolderInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var folder in folders)
            {
                folder.Parent = null;
                folder.Children.Clear();
                byPath.TryAdd(Key(folder.Path), folder);
            }

            ScannedFolders.Clear();
            foreach (var folder in byPath.Values)
            {
                for (var path = Path.GetDirectoryName(Key(folder.Path)); folder.Parent == null && !string.IsNullOrEmpty(path); path = Path.GetDirectoryName(path))
                {
                    folder.Parent = byPath.GetValueOrDefault(Key(path));
                }
                (folder.Parent?.Children ?? ScannedFolders).Add(folder);
            }

            var total = ScannedFolders.Sum(f => f.Size);
            foreach (var folder in Flatten(ScannedFolders))
            {
                folder.ScannedTotalSize = total;
            }
            SortFolders(ScannedFolders);
        }

        /// <summary>
        /// A second call on the same column reverses the order; a new column starts ascending for
        /// names and tags, largest first for the numbers.
        /// </summary>
        public void SortByColumn(string column)
        {
            SortAscending = column == SortColumn ? !SortAscending : column is "Name" or "Tag";
            SortColumn = column;
            SortFolders(ScannedFolders);
        }

        private void SortFolders(ObservableCollection<FolderInfo> folders)
        {
            Func<FolderInfo, object?> key = SortColumn switch
            {
                "Name" => f => f.Name,
                "Percentage" => f => f.DisplayPercentage,
                "FileCount" => f => f.FileCount,
                "Tag" => f => f.Tag,
                _ => f => f.Size
            };
            var sorted = (SortAscending ? folders.OrderBy(key) : folders.OrderByDescending(key)).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                var index = folders.IndexOf(sorted[i]);
                if (index != i) folders.Move(index, i);
            }
            foreach (var folder in folders)
            {
                SortFolders(folder.Children);
            }
        }

        /// <summary>
        /// Lists the folder's direct subfolders (with their total size) and then its files. A
        /// newer call cancels an older one still counting, so only the last folder asked for is
        /// shown.
        /// </summary>
        public async Task LoadFolderContentAsync(FolderInfo folder)
        {
            _contentCts?.Cancel();
            var cts = _contentCts = new CancellationTokenSource();
            SelectedFolder = folder;
            try
            {
                var items = await Task.Run(() => ReadFolderContent(folder.Path, cts.Token), cts.Token);
                cts.Token.ThrowIfCancellationRequested();
                FolderContentItems.Clear();
                foreach (var item in items)
                {
                    FolderContentItems.Add(item);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                StatusMessage = ex.Message;
            }
        }

        private static List<FolderContentItem> ReadFolderContent(string path, CancellationToken token)
        {
            var directory = new DirectoryInfo(path);
            var folders = directory.EnumerateDirectories().Select(d => new FolderContentItem
            {
                Name = d.Name,
                FullPath = d.FullName,
                Size = d.EnumerateFiles("*", AllFiles).Sum(f =>
                {
                    token.ThrowIfCancellationRequested();
                    return f.Length;
                }),
                Type = "Folder",
                LastModified = d.LastWriteTime,
                IsDirectory = true
            });
            var files = directory.EnumerateFiles().Select(f => new FolderContentItem
            {
                Name = f.Name,
                FullPath = f.FullName,
                Size = f.Length,
                Type = f.Extension,
                LastModified = f.LastWriteTime
            });
            return folders.OrderByDescending(f => f.Size).Concat(files.OrderByDescending(f => f.Size)).ToList();
        }

        /// <summary>
        /// The checked folders (IsDirectlySelected); below a checked folder nothing more is taken,
        /// so no folder is handled twice.
        /// </summary>
        public List<FolderInfo> GetCheckedFolders() => Checked(ScannedFolders).ToList();

        private static IEnumerable<FolderInfo> Checked(IEnumerable<FolderInfo> folders) =>
            folders.SelectMany(f => f.IsDirectlySelected ? new[] { f } : Checked(f.Children));

        /// <summary>
        /// Deletes the folders; those gone afterwards leave the tree, even when the operation
        /// failed part way.
        /// </summary>
        public Task DeleteFoldersAsync(IReadOnlyCollection<FolderInfo> folders) => RunAsync("Delete", async token =>
        {
            try
            {
                await _fileOperationService.DeleteFoldersAsync(folders, token);
            }
            finally
            {
                var deleted = folders.Where(f => !Directory.Exists(f.Path)).ToList();
                foreach (var folder in deleted)
                {
                    (folder.Parent?.Children ?? ScannedFolders).Remove(folder);
                }
                StatusMessage = $"Deleted {deleted.Count} of {folders.Count} folders";
            }
        });

        /// <summary>
        /// Moves each folder into targetFolder (as targetFolder\name), leaving a junction behind.
        /// </summary>
        public Task MoveFoldersAsync(IEnumerable<FolderInfo> folders, string targetFolder) =>
            MoveAsync("Move", folders.Select(f => (f, targetFolder)));

        /// <summary>
        /// Moves the suggested folders to the same path on the target drive (C:\Program
        /// Files\App to D:\Program Files\App), leaving a junction behind.
        /// </summary>
        public Task MigrateToDriveAsync(IEnumerable<MigrationItem> items, string driveRoot) =>
            MoveAsync("Migration", items.Select(i => (
                FindFolder(i.Path) ?? new FolderInfo { Path = i.Path, Size = i.Size },
                Path.Combine(driveRoot, Path.GetRelativePath(Path.GetPathRoot(i.Path)!, Path.GetDirectoryName(i.Path)!)))));

        /// <summary>
        /// Each folder goes into its destination folder under its own name.
        /// </summary>
        private Task MoveAsync(string operation, IEnumerable<(FolderInfo Folder, string Destination)> moves) => RunAsync(operation, async token =>
        {
            int moved = 0, total = 0;
            var failures = new List<string>();
            foreach (var (folder, destination) in moves)
            {
                total++;
                StatusMessage = $"Moving {folder.Path} to {destination}...";
                try
                {
                    await _fileOperationService.MoveFolderWithJunctionAsync(folder, destination, token);
                    // The old path is now a junction: the tree no longer looks inside it.
                    folder.IsSelected = false;
                    folder.Children.Clear();
                    folder.IsJunctionPoint = true;
                    moved++;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    failures.Add($"{folder.Path}: {ex.Message}");
                }
            }
            StatusMessage = string.Join("; ", failures.Prepend($"{operation}: {moved} of {total} folders moved"));
        });

        /// <summary>
        /// Asks the AI about the selected folder and follows its EXPLORE and EXPAND commands with
        /// further requests; each SCAN command describes a folder.
        /// </summary>
        [RelayCommand]
        public Task AIScanAsync() => RunAsync("AI scan", async token =>
        {
            if (SelectedFolderPath is not { } start)
            {
                StatusMessage = "Select a folder first";
                return;
            }
            if (!await _aiAnalysisService.IsEnabledAsync())
            {
                StatusMessage = "The AI service is not configured";
                return;
            }

            var pending = new Queue<(string Path, bool MultiLevel)>();
            pending.Enqueue((start, false));
            var described = 0;
            for (var requests = 0; requests < MaxAIRequests && pending.TryDequeue(out var next); requests++)
            {
                StatusMessage = $"AI scan: {next.Path}";
                var request = new AIDirectoryRequest
                {
                    CurrentPath = next.Path,
                    Directories = next.MultiLevel
                        ? await _folderExplorationService.GetMultiLevelSubdirectoriesAsync(next.Path, cancellationToken: token)
                        : await _folderExplorationService.GetTopSubdirectoriesAsync(next.Path, cancellationToken: token),
                    ExtensionSummary = await _folderExplorationService.GetExtensionSummaryAsync(next.Path, token)
                };
                var response = await _aiAnalysisService.SendDirectoryCommandAsync(request, token);
                foreach (var command in response?.Commands ?? new List<AICommand>())
                {
                    var path = Path.IsPathRooted(command.Name)
                        ? command.Name
                        : Locate(request.Directories, next.Path, command.Name) ?? Path.Combine(next.Path, command.Name);
                    switch (command.Action.ToUpperInvariant())
                    {
                        case "SCAN":
                            await SaveAIDescriptionAsync(path, command, token);
                            described++;
                            break;
                        case "EXPLORE":
                            pending.Enqueue((path, false));
                            break;
                        case "EXPAND":
                            pending.Enqueue((path, true));
                            break;
                    }
                }
            }
            StatusMessage = $"AI scan finished: {described} folders described";
        });

        /// <summary>
        /// The full path of the folder called name in a request's directory tree.
        /// </summary>
        private static string? Locate(IEnumerable<AIDirectoryInfo>? directories, string parent, string name)
        {
            foreach (var directory in directories ?? Enumerable.Empty<AIDirectoryInfo>())
            {
                var path = Path.Combine(parent, directory.Name);
                if (directory.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) return path;
                if (Locate(directory.Subdirectories, path, name) is { } found) return found;
            }
            return null;
        }

        private async Task SaveAIDescriptionAsync(string path, AICommand command, CancellationToken token)
        {
            var description = new FolderDescription
            {
                PathPattern = _pathMatchingService.ConvertPathToPattern(path),
                Description = command.Description ?? string.Empty,
                CleanupRecommendation = command.CleanupRecommendation ?? string.Empty,
                IsFromAI = true,
                Tag = command.Tag,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            await _folderDescriptionService.SaveDescriptionAsync(description.PathPattern, description.Description, description.CleanupRecommendation, true, command.Tag, token);
            await _folderDescriptionService.UploadSingleDescriptionAsync(description, token);
            if (FindFolder(path) is { } folder)
            {
                ShowDescription(folder, command.Description, command.CleanupRecommendation, command.Tag, DescriptionSource.AI);
                folder.AiThoughts = command.Thoughts;
            }
        }

        /// <summary>
        /// Scans the chosen groups ("ProgramFiles", "ProgramFilesX86", "AppDataLocal",
        /// "AppDataLocalLow", "AppDataRoaming"), asks the AI which folders to move and uploads its
        /// suggestions. Gives the answer (null on failure) and the source paths already moved.
        /// </summary>
        public async Task<(AIMigrationResponse? Response, HashSet<string> MigratedPaths)> AnalyzeMigrationAsync(IReadOnlyCollection<string> sourceTypes)
        {
            AIMigrationResponse? response = null;
            var migrated = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            await RunAsync("AI migration", async token =>
            {
                if (!await _aiAnalysisService.IsEnabledAsync())
                {
                    StatusMessage = "The AI service is not configured";
                    return;
                }
                StatusMessage = "Scanning application folders...";
                var applications = new List<MigrationApplicationInfo>();
                foreach (var sourceType in sourceTypes)
                {
                    applications.AddRange((await ScanGroupAsync(sourceType, token)).Select(a => new MigrationApplicationInfo
                    {
                        Name = a.Name,
                        Path = a.Path,
                        Size = a.Size,
                        SourceType = a.SourceType
                    }));
                }

                StatusMessage = $"Asking the AI about {applications.Count} folders...";
                response = await _aiAnalysisService.SendMigrationAnalysisAsync(new AIMigrationRequest
                {
                    Applications = applications,
                    IsSSD = _hardwareService.IsSSD(SystemDrive),
                    SourceTypes = sourceTypes.ToList()
                }, token);
                if (response?.Migrations.Count > 0)
                {
                    await _apiClient.UploadMigrationSuggestionAsync(new UploadMigrationSuggestionRequest
                    {
                        Suggestions = response.Migrations.Select(m => new MigrationSuggestionDto
                        {
                            PathPattern = _pathMatchingService.ConvertPathToPattern(m.Path),
                            Reason = m.Reason,
                            Recommended = true,
                            IsFromAI = true
                        }).ToList()
                    });
                }
                migrated.UnionWith((await _hardLinkBackupService.GetAllBackupsAsync()).Select(b => b.SourcePath));
                StatusMessage = $"The AI suggests moving {response?.Migrations.Count ?? 0} folders";
            });
            return (response, migrated);
        }

        private Task<List<ProgramFilesApplication>> ScanGroupAsync(string sourceType, CancellationToken token) => sourceType switch
        {
            "ProgramFiles" => _programFilesScanService.ScanProgramFilesAsync(token),
            "ProgramFilesX86" => _programFilesScanService.ScanProgramFilesX86Async(token),
            "AppDataLocal" => _programFilesScanService.ScanAppDataLocalAsync(token),
            "AppDataLocalLow" => _programFilesScanService.ScanAppDataLocalLowAsync(token),
            "AppDataRoaming" => _programFilesScanService.ScanAppDataRoamingAsync(token),
            _ => throw new ArgumentException($"Unknown folder group {sourceType}", nameof(sourceType))
        };

        /// <summary>
        /// Gives every folder of the tree its stored description and tag, and marks the folders
        /// recommended for moving (and their ancestors).
        /// </summary>
        private async Task AnnotateFoldersAsync(CancellationToken token)
        {
            foreach (var folder in Flatten(ScannedFolders).ToList())
            {
                token.ThrowIfCancellationRequested();
                if (await _folderDescriptionService.FindMatchingDescriptionAsync(folder.Path, token) is { } description)
                {
                    ShowDescription(folder, description.Description, description.CleanupRecommendation, description.Tag, DescriptionSource.Database);
                }
                if ((await _migrationSuggestionService.FindMatchingMigrationAsync(folder.Path, token))?.Recommended == true)
                {
                    folder.IsMigratable = true;
                    for (var parent = folder.Parent; parent != null; parent = parent.Parent)
                    {
                        parent.HasChildMigratable = true;
                    }
                }
            }
        }

        private static void ShowDescription(FolderInfo folder, string? description, string? recommendation, string? tag, DescriptionSource source)
        {
            folder.Description = description;
            folder.CleanupRecommendation = recommendation;
            folder.Tag = Enum.TryParse<FolderTag>(tag, true, out var parsed) ? parsed : null;
            folder.DescriptionSource = source;
        }

        /// <summary>
        /// Runs one cancellable operation (CancelCommand stops the latest); its failure or
        /// cancellation ends up in the status line.
        /// </summary>
        private async Task RunAsync(string operation, Func<CancellationToken, Task> work)
        {
            var cts = _cts = new CancellationTokenSource();
            try
            {
                await work(cts.Token);
            }
            catch (OperationCanceledException)
            {
                StatusMessage = $"{operation} cancelled";
            }
            catch (Exception ex)
            {
                StatusMessage = $"{operation} failed: {ex.Message}";
            }
            finally
            {
                // Progress posted by the workers arrives before this continuation, so nothing
                // overwrites the cleared text.
                ProgressText = string.Empty;
            }
        }

        /// <summary>
        /// The drive's root ("C:\") when path is the root of a ready NTFS drive, else null.
        /// </summary>
        private static string? NtfsDriveRoot(string path)
        {
            var root = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root) || !string.Equals(Key(path), Key(root), StringComparison.OrdinalIgnoreCase)) return null;
            var drive = new DriveInfo(root);
            return drive.IsReady && drive.DriveFormat == "NTFS" ? drive.Name : null;
        }

        private void OnScanProgress(object? sender, ScanProgressEventArgs e) =>
            ReportProgress(e.TotalDirectories > 0 ? $"{e.ScannedDirectories}/{e.TotalDirectories}: {e.CurrentDirectory}" : e.CurrentDirectory);

        private void OnFolderFound(object? sender, FolderInfo folder)
        {
            var count = Interlocked.Increment(ref _foundCount);
            OnUi(() => StatusMessage = $"{count} folders found");
        }

        /// <summary>
        /// Shows the latest progress text. At most one update waits on the UI thread at a time,
        /// however fast the workers report.
        /// </summary>
        private void ReportProgress(string text)
        {
            if (Interlocked.Exchange(ref _pendingProgress, text) == null)
            {
                OnUi(() => ProgressText = Interlocked.Exchange(ref _pendingProgress, null) ?? ProgressText);
            }
        }

        private void OnUi(Action action)
        {
            if (_uiContext != null) _uiContext.Post(_ => action(), null);
            else action();
        }

        private FolderInfo? FindFolder(string path) =>
            Flatten(ScannedFolders).FirstOrDefault(f => string.Equals(Key(f.Path), Key(path), StringComparison.OrdinalIgnoreCase));

        private static IEnumerable<FolderInfo> Flatten(IEnumerable<FolderInfo> folders) =>
            folders.SelectMany(f => Flatten(f.Children).Prepend(f));

        private static string Key(string path) => path.TrimEnd('\\', '/');
    }
}
