/*
 * Holds one category's items for display, and computes the tri-state selection and the formatted
 * total size from those items on each read rather than storing them. The view model calls
 * NotifyChildSelectionChanged whenever an item's selection or size changes, which is how bindings
 * learn that both computed values have changed. Setting IsSelected pushes the choice down to every
 * item.
 */
using DiskSpaceCleaner.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// 清理项类别分组
    /// </summary>
    public class CleanupCategoryGroup : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool? _isSelected;

        public CleanupCategoryGroup()
        {
            Items = new ObservableCollection<CleanupItem>();
            // Groups start collapsed; the view model's ExpandAll and CollapseAll change this.
            _isExpanded = false; // 默认折叠
        }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 类别描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 类别图标
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 类别枚举
        /// </summary>
        public CleanupCategory Category { get; set; }

        /// <summary>
        /// 是否在此类别前显示分隔线
        /// </summary>
        public bool ShowSeparator { get; set; }

        /// <summary>
        /// 项目集合
        /// </summary>
        public ObservableCollection<CleanupItem> Items { get; set; }

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Raises a notification only on an actual change.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        /// <summary>
        /// 是否选中（子项的聚合状态）
        /// </summary>
        public bool? IsSelected
        {
            // Derived from the items: an empty group or one with none selected gives false, all
            // selected gives true, and anything else gives null. For example, 3 items with 1
            // selected yield null.
            get
            {
                if (Items.Count == 0) return false;
                var selectedCount = Items.Count(x => x.IsSelected);
                if (selectedCount == 0) return false;
                if (selectedCount == Items.Count) return true;
                return null; // 部分选中
            }
            set
            {
                // A null value, as a tri-state checkbox may send, is ignored. True or false is
                // applied only when it differs from the current aggregate, and each item
                // assignment also fires the view model's handler, which notifies this group again.
                if (value.HasValue && IsSelected != value)
                {
                    _isSelected = value;
                    foreach (var item in Items)
                    {
                        item.IsSelected = value.Value;
                    }
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// 项目数量
        /// </summary>
        public int ItemCount => Items.Count;

        /// <summary>
        /// 总大小
        /// </summary>
        public string TotalSize
        {
            // Recomputed from the current item sizes on each read; a total of 0 shows as a dash.
            get
            {
                var totalBytes = Items.Sum(x => x.EstimatedSize);
                return FormatSize(totalBytes);
            }
        }

        /// <summary>
        /// 通知子项选中状态已改变（用于统一触发三态复选框刷新）
        /// </summary>
        public void NotifyChildSelectionChanged()
        {
            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(TotalSize));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses the same 1024-step scaling as the view model's formatter, except that zero returns
        /// "-" instead of "0 B". For example, 2048 gives 2 KB.
        /// </summary>
        private string FormatSize(long bytes)
        {
            if (bytes == 0) return "-";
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
    }
}
