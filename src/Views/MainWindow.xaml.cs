using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DiskSpaceCleaner.Models;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.ViewModels;
using DiskSpaceCleaner.Resources.Localization;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace DiskSpaceCleaner.Views
{
    public partial class MainWindow : MetroWindow
    {
        private readonly ITutorialService _tutorialService;

        /// <summary>
        /// The tutorial and the activation prompt are started from Loaded, not from here, and they
        /// run in sequence: the prompt comes only after the tutorial has finished or been skipped.
        /// </summary>
        public MainWindow(MainViewModel viewModel, ITutorialService tutorialService)
        {
            InitializeComponent();
            DataContext = viewModel;
            _tutorialService = tutorialService;
            
            // Windows之间的引导协调
            this.Loaded += MainWindow_Loaded;
            
            // 监听引导完成事件
            TutorialOverlay.TutorialCompleted += TutorialOverlay_TutorialCompleted;
        }
        
        /// <summary>
        /// This is an async void event handler. Column widths are pushed first so the header
        /// matches the columns before any overlay or dialog appears.
        /// </summary>
        private async void MainWindow_Loaded(object? sender, RoutedEventArgs e)
        {
            // 在窗口加载完成后更新所有列宽
            UpdateAllColumnWidths();
            
            // 监听HeaderGrid的布局更新
            if (HeaderGrid != null)
            {
                // LayoutUpdated fires after every layout pass, so any resize of the header
                // re-pushes the column widths.
                HeaderGrid.LayoutUpdated += HeaderGrid_LayoutUpdated;
            }
            
            // 检查是否需要显示引导
            bool shouldShowTutorial = await _tutorialService.ShouldShowTutorialAsync();
            
            // When the tutorial runs, the activation check is deferred to
            // TutorialOverlay_TutorialCompleted. The prompt then appears only once the overlay
            // raises TutorialCompleted.
            if (shouldShowTutorial)
            {
                // 显示引导，激活窗口会在引导完成后进行
                await CheckAndShowTutorialAsync();
            }
            else
            {
                // 不显示引导，直接检查是否需要显示激活窗口
                await CheckAndShowActivationPromptAsync();
            }
        }
        
        /// <summary>
        /// The 1000 ms wait lets the buttons be laid out before their positions are read. Any
        /// failure is only written to debug output, and the tutorial does not start.
        /// </summary>
        private async System.Threading.Tasks.Task CheckAndShowTutorialAsync()
        {
            try
            {
                // 等待MainWindow完全渲染并获取正确的UI位置
                await System.Threading.Tasks.Task.Delay(1000);
                
                // 确保在UI线程中执行
                Dispatcher.Invoke(() =>
                {
                    ShowTutorial();
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Failed to check tutorial status: {ex.Message}");
            }
        }
        
        /// <summary>
        /// No prompt is shown when App.ServiceProvider is null, the service is not registered, or
        /// the licence is valid. Exceptions only go to debug output.
        /// </summary>
        private async System.Threading.Tasks.Task CheckAndShowActivationPromptAsync()
        {
            try
            {
                // 检查是否需要显示激活提示
                var licenseService = App.ServiceProvider?.GetService<DiskSpaceCleaner.Services.ILicenseValidationService>();
                if (licenseService != null && !licenseService.IsLicenseValid())
                {
                    // 延迟一点显示激活窗口，让主窗口完全显示
                    await System.Threading.Tasks.Task.Delay(800);
                    
                    // ShowActivationPrompt calls ShowDialog, so this call blocks until the
                    // activation window closes.
                    Dispatcher.Invoke(() =>
                    {
                        ShowActivationPrompt();
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Failed to check activation status: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 显示引导
        /// </summary>
        private void ShowTutorial()
        {
            // The tutorial starts only if all three buttons resolve. Any failure, including a
            // transform error, is logged to debug output and the overlay is left untouched.
            try
            {
                // 遍历整个窗口的可视化树来找到按钮
                var autoCleanButton = FindButtonByName("AutoCleanButton");
                var aiScanButton = FindButtonByName("AIScanButton");
                var aiMigrationButton = FindButtonByName("AIMigrationButton");
                
                if (autoCleanButton != null && aiScanButton != null && aiMigrationButton != null)
                {
                    // 获取按钮相对于Window的位置
                    var autoCleanPos = autoCleanButton.TransformToAncestor(this).Transform(new Point(0, 0));
                    var aiScanPos = aiScanButton.TransformToAncestor(this).Transform(new Point(0, 0));
                    var aiMigrationPos = aiMigrationButton.TransformToAncestor(this).Transform(new Point(0, 0));
                    
                    System.Diagnostics.Debug.WriteLine($"AutoClean button position: {autoCleanPos}");
                    System.Diagnostics.Debug.WriteLine($"AIScan button position: {aiScanPos}");
                    System.Diagnostics.Debug.WriteLine($"AIMigration button position: {aiMigrationPos}");
                    
                    // 获取按钮实际大小
                    var autoCleanSize = new Size(autoCleanButton.ActualWidth, autoCleanButton.ActualHeight);
                    var aiScanSize = new Size(aiScanButton.ActualWidth, aiScanButton.ActualHeight);
                    var aiMigrationSize = new Size(aiMigrationButton.ActualWidth, aiMigrationButton.ActualHeight);
                    
                    // 设置按钮位置信息
                    TutorialOverlay.SetButtonPositions(autoCleanPos, autoCleanSize, aiScanPos, aiScanSize, aiMigrationPos, aiMigrationSize);
                    
                    // 启动引导
                    TutorialOverlay.StartTutorial();
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine($"Buttons not found: AutoClean={autoCleanButton != null}, AIScan={aiScanButton != null}, AIMigration={aiMigrationButton != null}");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Failed to show tutorial: {ex.Message}");
                System.Diagnostics.Debug.WriteLine($"Stack trace: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// 按钮查找帮助方法
        /// </summary>
        private Button? FindButtonByName(string name)
        {
            // FindName searches this window's name scope. It returns null when the name is absent
            // or the element is not a Button.
            return this.FindName(name) as Button;
        }
        
        /// <summary>
        /// The tutorial is marked as shown before the licence check, so a failing or dismissed
        /// prompt does not bring the tutorial back on the next start.
        /// </summary>
        private async void TutorialOverlay_TutorialCompleted(object? sender, EventArgs e)
        {
            // 引导完成后标记为已显示
            await _tutorialService.MarkTutorialAsShownAsync();
            
            // 引导完成后检查是否需要显示激活窗口
            await CheckAndShowActivationPromptAsync();
        }
        
        /// <summary>
        /// 显示激活提示窗口
        /// </summary>
        private void ShowActivationPrompt()
        {
            try
            {
                System.Diagnostics.Debug.WriteLine("Attempting to show activation prompt window...");
                
                // 获取激活窗口实例
                var activationWindow = App.ServiceProvider?.GetService<ActivationPromptWindow>();
                if (activationWindow != null)
                {
                    // Owner is set before ShowDialog so the prompt stays above the main window and
                    // the main window is blocked until the prompt closes.
                    System.Diagnostics.Debug.WriteLine("Activation window created successfully");
                    // 设置模态关系
                    activationWindow.Owner = this;
                    // 显示模态窗口（阻止主窗口交互）
                    activationWindow.ShowDialog();
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("Failed to get ActivationPromptWindow from service provider");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Failed to show activation prompt: {ex.Message}");
                System.Diagnostics.Debug.WriteLine($"Stack trace: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// HeaderGrid布局更新时重新更新列宽
        /// </summary>
        private void HeaderGrid_LayoutUpdated(object? sender, EventArgs e)
        {
            UpdateAllColumnWidths();
        }

        /// <summary>
        /// 更新所有列宽到资源字典
        /// </summary>
        private void UpdateAllColumnWidths()
        {
            // Widths are pushed only when positive and not NaN. A column that has not been
            // measured yet (width 0) keeps its previous value. The same rule applies to every
            // column below.
            if (CheckBoxColumn != null && !double.IsNaN(CheckBoxColumn.ActualWidth) && CheckBoxColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetCheckBoxWidth(this, CheckBoxColumn.ActualWidth);
            }

            if (NameColumn != null && !double.IsNaN(NameColumn.ActualWidth) && NameColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetNameWidth(this, NameColumn.ActualWidth);
            }

            if (SizeColumn != null && !double.IsNaN(SizeColumn.ActualWidth) && SizeColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetSizeWidth(this, SizeColumn.ActualWidth);
            }

            if (PercentageColumn != null && !double.IsNaN(PercentageColumn.ActualWidth) && PercentageColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetPercentageWidth(this, PercentageColumn.ActualWidth);
            }

            if (FilesColumn != null && !double.IsNaN(FilesColumn.ActualWidth) && FilesColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetFilesWidth(this, FilesColumn.ActualWidth);
            }

            if (TagColumn != null && !double.IsNaN(TagColumn.ActualWidth) && TagColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetTagWidth(this, TagColumn.ActualWidth);
            }

            if (DescriptionColumn != null && !double.IsNaN(DescriptionColumn.ActualWidth) && DescriptionColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetDescriptionWidth(this, DescriptionColumn.ActualWidth);
            }

            // 更新推荐列宽度
            if (RecommendationColumn != null && !double.IsNaN(RecommendationColumn.ActualWidth) && RecommendationColumn.ActualWidth > 0)
            {
                ColumnWidthHelper.SetRecommendationWidth(this, RecommendationColumn.ActualWidth);
            }
        }

        /// <summary>
        /// 列宽调整事件处理程序
        /// </summary>
        private void ColumnSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        /// <summary>
        /// 处理文件夹项的鼠标左键按下事件（用于避免CheckBox点击时触发TreeView选中）
        /// </summary>
        private void FolderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 检查是否直接点击了CheckBox或其内部元素
            var originalSource = e.OriginalSource as DependencyObject;
            // The walk goes from the clicked element up to the item that raised the event, and
            // stops there. Only a CheckBox inside this item suppresses selection.
            if (originalSource != null)
            {
                DependencyObject? parent = originalSource;
                while (parent != null && parent != sender)
                {
                    // 如果点击的是CheckBox或其内部元素，不触发TreeView选中
                    if (parent is CheckBox)
                    {
                        // The event is not marked handled, so the CheckBox still receives the
                        // click and toggles.
                        return;
                    }
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }

            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                var element = sender as FrameworkElement;
                if (element != null)
                {
                    var folderInfo = element.DataContext as FolderInfo;
                    if (folderInfo != null)
                    {
                        // The chart selection is updated before the content load starts. The load
                        // is not awaited.
                        viewModel.SelectFolderForChartCommand.Execute(folderInfo);
                        viewModel.LoadFolderContentAsync(folderInfo);
                    }
                }
            }
        }

        /// <summary>
        /// CheckBox点击事件（阻止事件冒泡，避免触发TreeView选中）
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Marking Click handled stops it bubbling to the tree item, where it would otherwise
            // select the folder.
            e.Handled = true;
        }
        
        /// <summary>
        /// 按名称排序
        /// </summary>
        private void SortByName_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                // The string keys here must match what MainViewModel.SortByColumn expects.
                viewModel.SortByColumn("Name");
            }
        }

        /// <summary>
        /// 按大小排序
        /// </summary>
        private void SortBySize_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.SortByColumn("Size");
            }
        }

        /// <summary>
        /// 按占比排序
        /// </summary>
        private void SortByPercentage_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.SortByColumn("Percentage");
            }
        }

        /// <summary>
        /// 按数量排序
        /// </summary>
        private void SortByFileCount_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.SortByColumn("FileCount");
            }
        }

        /// <summary>
        /// 按标记排序
        /// </summary>
        private void SortByTag_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.SortByColumn("Tag");
            }
        }

        /// <summary>
        /// 横向滚动时，通过TranslateTransform让表头跟着一起滚动，
        /// 避免ListViewItem的Padding导致列宽与表头对不齐的问题。
        /// </summary>
        private void TreeViewScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only horizontal changes move the header. The offset is negated so the header slides
            // with the content: at offset 120 the header shifts 120 units left.
            if (e.HorizontalChange != 0 && HeaderGrid != null)
            {
                var transform = new TranslateTransform(-e.HorizontalOffset, 0);
                HeaderGrid.RenderTransform = transform;
            }
        }

        /// <summary>
        /// 处理鼠标滚轮事件：直接通过设置ScrollViewer.VerticalOffset来触发滚动。
        /// 使用PreviewMouseWheel而不是MouseWheel，因为MouseWheel可能被内部的ListBox或
        /// 虚拟化面板处理从而导致ScrollChanged不触发（表头不跟随上下滚动）。
        /// </summary>
        private void TreeViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the event handled stops inner controls from scrolling a second time.
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) return;

            // 计算新的滚动位置
            double newOffset = scrollViewer.VerticalOffset - e.Delta;
            
            // 限制滚动范围
            newOffset = Math.Max(0, Math.Min(newOffset, scrollViewer.ScrollableHeight));
            
            // 设置新的滚动位置
            scrollViewer.ScrollToVerticalOffset(newOffset);
            
            // 标记事件已处理
            e.Handled = true;
        }
        
        /// <summary>
        /// 右侧文件列表排序
        /// </summary>
        private void FolderContentDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorting is done by reordering the collection itself, so the DataGrid's built-in view
            // sort is cancelled.
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null) return;

            // 阻止默认排序
            e.Handled = true;

            var column = e.Column;
            // Any state other than Descending (including none) becomes Descending, so the first
            // click on a column sorts descending.
            var direction = column.SortDirection == ListSortDirection.Descending
                ? ListSortDirection.Ascending
                : ListSortDirection.Descending;

            // 更新列头排序方向
            column.SortDirection = direction;

            // The items are copied into a list before Clear. Otherwise the later re-add would read
            // from an already emptied collection.
            var items = viewModel.FolderContentItems.ToList();

            // 获取本地化的列名
            var nameHeader = LocalizationManager.Instance.GetString("FolderContent_ColumnName");
            var sizeHeader = LocalizationManager.Instance.GetString("FolderContent_ColumnSize");
            var typeHeader = LocalizationManager.Instance.GetString("FolderContent_ColumnType");
            var modifiedHeader = LocalizationManager.Instance.GetString("FolderContent_ColumnModified");

            // Columns are identified by their localized header text. If a header does not match
            // any string, no branch runs and the items are re-added in their current order.
            if (column.Header?.ToString() == nameHeader)
            {
                // 按名称排序
                if (direction == ListSortDirection.Ascending)
                {
                    // In every branch, directories stay above files whatever the direction,
                    // because true orders before false under OrderByDescending.
                    items = items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Name).ToList();
                }
                else
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Name).ToList();
                }
            }
            else if (column.Header?.ToString() == sizeHeader)
            {
                // 按大小排序
                if (direction == ListSortDirection.Ascending)
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Size).ToList();
                }
                else
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Size).ToList();
                }
            }
            else if (column.Header?.ToString() == typeHeader)
            {
                // 按类型排序
                if (direction == ListSortDirection.Ascending)
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Type).ToList();
                }
                else
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Type).ToList();
                }
            }
            else if (column.Header?.ToString() == modifiedHeader)
            {
                // 按修改时间排序
                if (direction == ListSortDirection.Ascending)
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.LastModified).ToList();
                }
                else
                {
                    items = items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.LastModified).ToList();
                }
            }

            // The same collection instance is refilled so existing bindings keep working.
            viewModel.FolderContentItems.Clear();
            foreach (var item in items)
            {
                viewModel.FolderContentItems.Add(item);
            }
        }

        /// <summary>
        /// 右侧文件列表双击事件
        /// </summary>
        private async void FolderContentDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null) return;

            var dataGrid = sender as DataGrid;
            // This acts on the selected row, not on the row under the mouse pointer.
            if (dataGrid?.SelectedItem is FolderContentItem item)
            {
                if (!item.IsDirectory)
                {
                    try
                    {
                        // UseShellExecute opens the file with its associated program. Without it,
                        // .NET tries to run the file as an executable.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = item.FullPath,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"无法打开文件: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // 在整个树形层级中查找目标文件夹
                    var targetFolder = FindFolderInTree(viewModel.ScannedFolders, item.FullPath);
                    // The order matters: parents are expanded before the folder is selected, and
                    // the content load is awaited before scrolling.
                    if (targetFolder != null)
                    {
                        // 展开所有父级文件夹
                        ExpandParentFolders(targetFolder);
                        
                        // 选中树中的文件夹
                        viewModel.SelectFolderForChartCommand.Execute(targetFolder);
                        
                        // 加载下一级文件夹内容
                        await viewModel.LoadFolderContentAsync(targetFolder);
                        
                        // 滚动到选中的文件夹
                        ScrollToTreeViewItem(targetFolder);
                    }
                    else
                    {
                        // 如果在树中找不到，直接加载子文件夹内容
                        var tempFolder = new FolderInfo { Path = item.FullPath, Size = item.Size };
                        await viewModel.LoadFolderContentAsync(tempFolder);
                    }
                }
            }
        }

        /// <summary>
        /// This is a depth-first search, and the first match wins. The comparison is ordinal and
        /// ignores case, so paths must otherwise be in the same form, with the same separators and
        /// trailing slash.
        /// </summary>
        private FolderInfo? FindFolderInTree(System.Collections.ObjectModel.ObservableCollection<FolderInfo> folders, string path)
        {
            foreach (var folder in folders)
            {
                if (folder.Path.Equals(path, StringComparison.OrdinalIgnoreCase))
                    return folder;

                if (folder.Children.Count > 0)
                {
                    var found = FindFolderInTree(folder.Children, path);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Only ancestors are expanded. The folder itself keeps its own IsExpanded state.
        /// </summary>
        private void ExpandParentFolders(FolderInfo folder)
        {
            var parent = folder.Parent;
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Lays the tree out after its ancestors were expanded, then walks the item containers
        /// from the root down to the folder; stops quietly when one is missing.
        /// </summary>
        private void ScrollToTreeViewItem(FolderInfo folder)
        {
            FolderTree.UpdateLayout();
            var chain = new Stack<FolderInfo>();
            for (var current = folder; current != null; current = current.Parent)
                chain.Push(current);

            ItemsControl container = FolderTree;
            while (chain.Count > 0)
            {
                if (container.ItemContainerGenerator.ContainerFromItem(chain.Pop()) is not TreeViewItem item)
                    return;
                container = item;
            }

            var target = (TreeViewItem)container;
            target.IsSelected = true;
            target.BringIntoView();
        }

        /// <summary>
        /// 右侧文件列表选择变化事件
        /// </summary>
        private void FolderContentDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                var dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    viewModel.SelectedContentItems = dataGrid.SelectedItems;
                }
            }
        }

        /// <summary>
        /// 右键菜单"返回上级文件夹"事件
        /// </summary>
        private async void GoToParentFolder_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel == null) return;

            var currentPath = viewModel.SelectedFolderPath;
            if (string.IsNullOrEmpty(currentPath)) return;

            try
            {
                // GetDirectoryName gives null for a root: "D:\a\b" becomes "D:\a", while "D:\"
                // becomes null and nothing happens.
                var parentPath = System.IO.Path.GetDirectoryName(currentPath);
                if (string.IsNullOrEmpty(parentPath)) return;

                // 查找父文件夹
                var parentFolder = FindFolderInTree(viewModel.ScannedFolders, parentPath);
                if (parentFolder != null)
                {
                    ExpandParentFolders(parentFolder);
                    viewModel.SelectFolderForChartCommand.Execute(parentFolder);
                    await viewModel.LoadFolderContentAsync(parentFolder);
                    ScrollToTreeViewItem(parentFolder);
                }
                else
                {
                    // Unlike the double-click fallback, this temporary folder has no size.
                    var tempFolder = new FolderInfo { Path = parentPath };
                    await viewModel.LoadFolderContentAsync(tempFolder);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"无法返回上级文件夹: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
