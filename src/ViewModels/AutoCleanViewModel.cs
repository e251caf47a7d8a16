/*
 * Presents a fixed set of cleanup items grouped into expandable categories, and drives scanning
 * and cleaning of the selected ones through the injected auto-clean service. The constructor
 * builds the commands and loads the items once. Each item's PropertyChanged is wired so that a
 * change in selection or size refreshes the owning group's aggregate and the view model's
 * SelectedCount and TotalEstimatedSize. Scan and clean share one cancellation source, which exists
 * only while IsScanning or IsCleaning is true and is what the Cancel command signals. When either
 * operation ends, WPF is asked to re-query command availability so that buttons gated on those
 * flags update.
 */
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Resources.Localization;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommandManager = System.Windows.Input.CommandManager;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// 自动清理ViewModel
    /// </summary>
    public class AutoCleanViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the item catalogue and does the scan and cleanup work; it is never null after
        /// construction.
        /// </summary>
        private readonly IAutoCleanService _autoCleanService;
        /// <summary>
        /// Created at the start of a scan or clean and disposed and cleared in that operation's
        /// finally block, so it is non-null only while an operation runs.
        /// </summary>
        private System.Threading.CancellationTokenSource? _cancellationTokenSource;
        private bool _isScanning;
        private bool _isCleaning;
        private string _statusMessage = string.Empty;
        private long _totalEstimatedSize;
        private int _selectedCount;

        /// <summary>
        /// Flat list of every loaded item, used by the selection commands and the totals;
        /// CategoryGroups holds the same item instances arranged by category.
        /// </summary>
        public ObservableCollection<CleanupItem> AllCleanupItems { get; } = new();
        public ObservableCollection<CleanupCategoryGroup> CategoryGroups { get; } = new();

        public AutoCleanViewModel(IAutoCleanService autoCleanService)
        {
            _autoCleanService = autoCleanService ?? throw new ArgumentNullException(nameof(autoCleanService));

            // Scan and clean are both blocked while either operation runs, and clean also needs at
            // least one selected item. Each async lambda becomes an async void Action, so the
            // async methods catch their own exceptions.
            ScanSelectedCommand = new RelayCommand(async () => await ScanSelectedAsync(), () => !IsScanning && !IsCleaning);
            CleanSelectedCommand = new RelayCommand(async () => await CleanSelectedAsync(), () => !IsScanning && !IsCleaning && SelectedCount > 0);
            SelectAllCommand = new RelayCommand(SelectAll);
            UnselectAllCommand = new RelayCommand(UnselectAll);
            SelectCategoryCommand = new RelayCommand<CleanupCategory>(SelectCategory);
            SelectSafeItemsCommand = new RelayCommand(SelectSafeItems);
            // Enabled only while an operation is running, which is also the only time
            // _cancellationTokenSource is set.
            CancelCommand = new RelayCommand(Cancel, () => IsScanning || IsCleaning);
            ExpandAllCommand = new RelayCommand(() => ExpandAll());
            CollapseAllCommand = new RelayCommand(() => CollapseAll());

            // Items are loaded synchronously, so both collections are filled by the time the
            // constructor returns.
            LoadCleanupItems();
        }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                // CanInteract is derived from both flags, so a change to either one must also
                // raise its notification.
                if (SetProperty(ref _isScanning, value))
                {
                    OnPropertyChanged(nameof(CanInteract));
                }
            }
        }

        public bool IsCleaning
        {
            get => _isCleaning;
            set
            {
                if (SetProperty(ref _isCleaning, value))
                {
                    OnPropertyChanged(nameof(CanInteract));
                }
            }
        }

        public bool CanInteract => !IsScanning && !IsCleaning;

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public long TotalEstimatedSize
        {
            get => _totalEstimatedSize;
            set => SetProperty(ref _totalEstimatedSize, value);
        }

        public int SelectedCount
        {
            get => _selectedCount;
            set => SetProperty(ref _selectedCount, value);
        }

        public ICommand ScanSelectedCommand { get; }
        public ICommand CleanSelectedCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand UnselectAllCommand { get; }
        public ICommand SelectCategoryCommand { get; }
        public ICommand SelectSafeItemsCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ExpandAllCommand { get; }
        public ICommand CollapseAllCommand { get; }

        /// <summary>
        /// Builds CategoryGroups and AllCleanupItems from the service's items. Items are grouped by
        /// category in enum order and sorted by name within each group, and each item gets a
        /// PropertyChanged handler that keeps its group and the totals in step. This runs once, so
        /// each item gets exactly one handler.
        /// </summary>
        private void LoadCleanupItems()
        {
            System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 开始加载清理项");
            var allItems = _autoCleanService.GetAllCleanupItems();

            // Holds the display name, icon and description for each category. Every category that
            // occurs in the service's items must have an entry here, because the lookup below uses
            // the indexer and throws KeyNotFoundException for a missing key.
            var categories = new Dictionary<CleanupCategory, (string Name, string Icon, string Description)>
            {
                { CleanupCategory.SystemCore, (LocalizationManager.Instance.GetString("AutoClean_SystemCore"), "🔧", LocalizationManager.Instance.GetString("AutoClean_SystemCoreDesc")) },
                { CleanupCategory.CacheAndTemp, (LocalizationManager.Instance.GetString("AutoClean_CacheAndTemp"), "📦", LocalizationManager.Instance.GetString("AutoClean_CacheTempDesc")) },
                { CleanupCategory.LogsAndDiagnostics, (LocalizationManager.Instance.GetString("AutoClean_LogsAndDiagnostics"), "📝", LocalizationManager.Instance.GetString("AutoClean_LogsDiagDesc")) },
                { CleanupCategory.Applications, (LocalizationManager.Instance.GetString("AutoClean_Applications"), "📱", LocalizationManager.Instance.GetString("AutoClean_ApplicationsDesc")) },
                { CleanupCategory.Virtualization, (LocalizationManager.Instance.GetString("AutoClean_Virtualization"), "🖥️", LocalizationManager.Instance.GetString("AutoClean_VirtualizationDesc")) },
                { CleanupCategory.SystemOptimization, (LocalizationManager.Instance.GetString("AutoClean_SystemOptimization"), "⚡", LocalizationManager.Instance.GetString("AutoClean_OptimizationDesc")) },
                { CleanupCategory.AIAutoClean, (LocalizationManager.Instance.GetString("AutoClean_AIAutoClean"), "🤖", LocalizationManager.Instance.GetString("AutoClean_AIAutoCleanDesc")) }
            };

            // 按类别分组
            var groupedByCategory = allItems
                .GroupBy(x => x.Category)
                .OrderBy(g => g.Key);

            foreach (var categoryGroup in groupedByCategory)
            {
                var categoryInfo = categories[categoryGroup.Key];
                // ShowSeparator is true only for the AIAutoClean group, so the view can draw a
                // line before that group alone.
                var group = new CleanupCategoryGroup
                {
                    Category = categoryGroup.Key,
                    CategoryName = categoryInfo.Name,
                    Icon = categoryInfo.Icon,
                    Description = categoryInfo.Description,
                    ShowSeparator = categoryGroup.Key == CleanupCategory.AIAutoClean
                };

                foreach (var item in categoryGroup.OrderBy(x => x.Name))
                {
                    // The handler captures this item's group. A selection change refreshes the
                    // group's tri-state and size and recounts both totals over all items. A size
                    // change refreshes the group and TotalEstimatedSize only, since the count is
                    // unaffected. Each recount walks the whole list, so SelectAll over n items
                    // makes n full passes.
                    item.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(CleanupItem.IsSelected))
                        {
                            group.NotifyChildSelectionChanged();
                            UpdateSelectedCount();
                            UpdateTotalSize();
                        }
                        else if (e.PropertyName == nameof(CleanupItem.EstimatedSize))
                        {
                            group.NotifyChildSelectionChanged();
                            UpdateTotalSize();
                        }
                    };
                    group.Items.Add(item);
                    AllCleanupItems.Add(item);
                }

                CategoryGroups.Add(group);
            }

            // Reports the item count and the category count, for example 12 items in 4 groups.
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_ItemsLoaded", allItems.Count, CategoryGroups.Count);
            System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 清理项加载完成: {allItems.Count} 个项目, {CategoryGroups.Count} 个类别");
        }

        /// <summary>
        /// Scans only the selected items. The reported total is read back from the items'
        /// EstimatedSize after the service call returns: for example, three items at 1 MB each give
        /// 3 MB.
        /// </summary>
        private async System.Threading.Tasks.Task ScanSelectedAsync()
        {
            var selectedItems = AllCleanupItems.Where(x => x.IsSelected).ToList();
            
            // With nothing selected, a prompt is shown and neither the flag nor the token source
            // is touched.
            if (selectedItems.Count == 0)
            {
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_SelectItems");
                return;
            }

            System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 开始扫描选中项目，共 {selectedItems.Count} 个");
            IsScanning = true;
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_Scanning", selectedItems.Count);

            // Each run gets a fresh source, because the previous run disposed its own in its
            // finally block.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();

            try
            {
                await _autoCleanService.ScanMultipleItemsAsync(selectedItems, _cancellationTokenSource.Token);
                
                var totalSize = selectedItems.Sum(x => x.EstimatedSize);
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_ScanComplete", FormatSize(totalSize));
                System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 扫描完成，总大小: {FormatSize(totalSize)}");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported separately from other failures, and both paths still
                // reach the finally block below.
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_ScanCancelled");
                System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 扫描被用户取消");
            }
            catch (Exception ex)
            {
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_ScanFailed", ex.Message);
                System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 扫描失败: {ex.Message}");
            }
            finally
            {
                // Runs on every exit path. It clears the flag, disposes and drops the token source
                // so that Cancel becomes a no-op, then asks WPF to re-query CanExecute, since
                // RelayCommand raises CanExecuteChanged only through
                // CommandManager.RequerySuggested. The null check on Application.Current skips
                // this step when no application object exists.
                IsScanning = false;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    CommandManager.InvalidateRequerySuggested();
                });
            }
        }

        /// <summary>
        /// Cleans the selected items whose EstimatedSize is above zero, asking for confirmation
        /// first when any of them is rated High or above. The space reported as freed is the sum of
        /// the pre-clean estimates for the items the service marked successful.
        /// </summary>
        private async System.Threading.Tasks.Task CleanSelectedAsync()
        {
            // Items whose size is 0 or below are excluded; if that leaves no items, a message is
            // shown and nothing runs.
            var selectedItems = AllCleanupItems.Where(x => x.IsSelected && x.EstimatedSize > 0).ToList();
            
            if (selectedItems.Count == 0)
            {
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_NoCleanableItems");
                return;
            }

            // 检查是否有高风险项目需要确认
            var highRiskItems = selectedItems.Where(x => x.Risk >= RiskLevel.High).ToList();
            // The modal dialog lists only the high-risk items. Closing it without confirming
            // aborts the whole batch, including the lower-risk items.
            if (highRiskItems.Count > 0)
            {
                var confirmDialog = new CleanupConfirmationDialog(highRiskItems)
                {
                    Owner = Application.Current.MainWindow
                };

                confirmDialog.ShowDialog();

                if (!confirmDialog.UserConfirmed)
                {
                    StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_CleanCancelled");
                    return;
                }
            }

            // The flag is raised only after confirmation, so a declined dialog leaves the commands
            // enabled.
            IsCleaning = true;
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_Cleaning", selectedItems.Count);

            _cancellationTokenSource = new System.Threading.CancellationTokenSource();

            try
            {
                System.Diagnostics.Debug.WriteLine("");
                System.Diagnostics.Debug.WriteLine("=== 开始批量清理 ===");
                System.Diagnostics.Debug.WriteLine($"选中项目数: {selectedItems.Count}");
                
                // results maps each item Id to success, and requiresReboot carries the labels that
                // are passed on to the reboot prompt.
                var (results, requiresReboot) = await _autoCleanService.ExecuteMultipleCleanupAsync(selectedItems, _cancellationTokenSource.Token);
                
                var successCount = results.Count(x => x.Value);
                System.Diagnostics.Debug.WriteLine("");
                System.Diagnostics.Debug.WriteLine("=== 清理统计 ===");
                
                // An item missing from results counts as failed. For example, with 5 items
                // selected and 4 entries in results, 3 of them true, successCount is 3 and the
                // message reads 3 of 5.
                var successfulItems = selectedItems.Where(x => results.ContainsKey(x.Id) && results[x.Id]).ToList();
                foreach (var item in successfulItems)
                {
                    System.Diagnostics.Debug.WriteLine($"  ✓ {item.Name}: {FormatSize(item.EstimatedSize)}");
                }
                
                var freedSpace = successfulItems.Sum(x => x.EstimatedSize);
                System.Diagnostics.Debug.WriteLine("");
                System.Diagnostics.Debug.WriteLine($"成功清理: {successCount}/{selectedItems.Count} 项");
                System.Diagnostics.Debug.WriteLine($"释放空间: {FormatSize(freedSpace)}");
                System.Diagnostics.Debug.WriteLine("=== 清理完成 ===");
                System.Diagnostics.Debug.WriteLine("");
                
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_CleanComplete", successCount, selectedItems.Count, FormatSize(freedSpace));
                
                // 显示重启对话框
                if (requiresReboot.Count > 0)
                {
                    // Dispatcher.Invoke is synchronous, so the message box opens before the
                    // finally block clears IsCleaning, and the flag stays set until the user
                    // answers.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        ShowRebootDialog(requiresReboot);
                    });
                }
            }
            catch (OperationCanceledException)
            {
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_CleanCancelled");
            }
            catch (Exception ex)
            {
                StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_CleanFailed", ex.Message);
            }
            finally
            {
                // Uses the same exit sequence as ScanSelectedAsync, so the cancellation source is
                // never left behind after a clean.
                IsCleaning = false;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    CommandManager.InvalidateRequerySuggested();
                });
            }
        }

        /// <summary>
        /// Each assignment fires that item's handler, so counts and group states update item by
        /// item.
        /// </summary>
        private void SelectAll()
        {
            System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 选择全部项目");
            foreach (var item in AllCleanupItems)
            {
                item.IsSelected = true;
            }
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_AllSelected", AllCleanupItems.Count);
        }

        private void UnselectAll()
        {
            System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 取消全部选择");
            foreach (var item in AllCleanupItems)
            {
                item.IsSelected = false;
            }
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_AllUnselected");
        }

        /// <summary>
        /// Adds one category's items to the selection without clearing other categories. The status
        /// text receives the category value itself, not its localized name.
        /// </summary>
        private void SelectCategory(CleanupCategory category)
        {
            var items = AllCleanupItems.Where(x => x.Category == category).ToList();
            System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 选择类别: {category}, 共 {items.Count} 个项目");
            
            foreach (var item in items)
            {
                item.IsSelected = true;
            }
            
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_CategorySelected", items.Count, category);
        }

        /// <summary>
        /// Replaces the whole selection: items rated Safe or below become selected and every other
        /// item is deselected, unlike SelectCategory, which only adds.
        /// </summary>
        private void SelectSafeItems()
        {
            var safeItems = AllCleanupItems.Where(x => x.Risk <= RiskLevel.Safe).ToList();
            System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 选择安全项目，共 {safeItems.Count} 个");
            
            foreach (var item in AllCleanupItems)
            {
                item.IsSelected = safeItems.Contains(item);
            }
            
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_SafeItemsSelected", safeItems.Count);
        }

        /// <summary>
        /// Only signals the token. The running operation sees it through the token passed to the
        /// service and resets its flags in its own finally block, and its cancelled message then
        /// overwrites this status.
        /// </summary>
        private void Cancel()
        {
            System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 用户请求取消操作");
            _cancellationTokenSource?.Cancel();
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_CancelRequested");
        }

        /// <summary>
        /// Expansion state lives on each group, so this only sets IsExpanded, and each group raises
        /// its own notification.
        /// </summary>
        private void ExpandAll()
        {
            System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 展开所有类别");
            foreach (var group in CategoryGroups)
            {
                group.IsExpanded = true;
            }
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_AllExpanded");
        }

        private void CollapseAll()
        {
            System.Diagnostics.Debug.WriteLine("[AutoCleanVM] 折叠所有类别");
            foreach (var group in CategoryGroups)
            {
                group.IsExpanded = false;
            }
            StatusMessage = LocalizationManager.Instance.GetString("AutoCleanViewModel_AllCollapsed");
        }

        /// <summary>
        /// The count is recomputed from scratch on every change rather than incremented, so it
        /// matches the items' current state.
        /// </summary>
        private void UpdateSelectedCount()
        {
            SelectedCount = AllCleanupItems.Count(x => x.IsSelected);
        }

        private void UpdateTotalSize()
        {
            TotalEstimatedSize = AllCleanupItems.Where(x => x.IsSelected).Sum(x => x.EstimatedSize);
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or TB is reached, then prints up to two
        /// decimals. For example, 1536 gives 1.5 KB, 5368709120 gives 5 GB and 0 gives 0 B;
        /// negative values skip the loop and print in bytes.
        /// </summary>
        private string FormatSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024.0;
            }
            return $"{len:0.##} {sizes[order]}";
        }
        
        /// <summary>
        /// 显示重启对话框
        /// </summary>
        private void ShowRebootDialog(List<string> requiresRebootItems)
        {
            // Join puts the separator only between names, so the first name carries no bullet
            // unless the localized template adds one.
            var itemsMessage = string.Join("\n• ", requiresRebootItems);
            
            // A restart is started only if the user answers Yes; answering No simply returns.
            var result = MessageBox.Show(
                LocalizationManager.Instance.GetString("AutoCleanViewModel_RebootRequired", itemsMessage),
                LocalizationManager.Instance.GetString("AutoCleanViewModel_RebootTitle"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);
            
            if (result == MessageBoxResult.Yes)
            {
                // Runs the Windows shutdown command with /r and a 30-second delay, without a
                // console window. If the process fails to start, the error is logged and shown in
                // an error box.
                try
                {
                    // 执行重启
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "shutdown",
                        Arguments = "/r /t 30 /c \"系统将在30秒后重启以完成清理操作。\"",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"[AutoCleanVM] 重启失败: {ex.Message}");
                    MessageBox.Show(
                        LocalizationManager.Instance.GetString("AutoCleanViewModel_RebootFailed", ex.Message),
                        LocalizationManager.Instance.GetString("AutoCleanViewModel_Error"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }
    }
}
