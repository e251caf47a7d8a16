using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DiskSpaceCleaner.Models
{
    public partial class FolderInfo : ObservableObject
    {
        [Required]
        public string Path { get; set; } = string.Empty;
        
        public long Size { get; set; }
        public long FileCount { get; set; }
        public long FolderCount { get; set; }
        public DateTime? LastModified { get; set; }
        public DateTime? Created { get; set; }
        public FolderInfo? Parent { get; set; }
        public ObservableCollection<FolderInfo> Children { get; set; } = new();
        
        // Properties for the new immediate display model
        public bool IsDirectlySelected { get; set; } = false;

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private bool _isExpanded;

        [ObservableProperty]
        private bool _isVisible = true;

        [ObservableProperty]
        private string? _description;

        [ObservableProperty]
        private string? _cleanupRecommendation;

        [ObservableProperty]
        private CleanupRecommendationLevel _cleanupRecommendationLevel = CleanupRecommendationLevel.Unknown;

        [ObservableProperty]
        private bool _isMigratable = false;

        [ObservableProperty]
        private bool _hasChildMigratable = false;

        [ObservableProperty]
        private DescriptionSource _descriptionSource = DescriptionSource.None;

        [ObservableProperty]
        private FolderTag? _tag;

        [ObservableProperty]
        private string? _aiThoughts;

        [ObservableProperty]
        private bool _isJunctionPoint = false;

        /// <summary>
        /// Checking or unchecking a folder pushes the same state down the whole subtree, but only
        /// this node gets IsDirectlySelected.
        /// </summary>
        partial void OnIsSelectedChanged(bool value)
        {
            // Update IsDirectlySelected flag when IsSelected changes
            // This is called when the checkbox is clicked
            if (value)
            {
                // If we're checking this folder, mark it as directly selected
                IsDirectlySelected = true;
                
                // When checked, check all children for display purposes
                // but leave the IsDirectlySelected flag as false to indicate indirect selection
                SetChildrenSelectedForDisplay(true);
            }
            else
            {
                // If we're unchecking this folder, clear the directly selected flag
                IsDirectlySelected = false;
                
                // When unchecked, uncheck all children
                SetChildrenSelectedForDisplay(false);
            }
        }

        /// <summary>
        /// Descendants are changed through SetIsSelectedSilently, so their own OnIsSelectedChanged
        /// never runs and their IsDirectlySelected stays as it was.
        /// </summary>
        private void SetChildrenSelectedForDisplay(bool isSelected)
        {
            foreach (var child in Children)
            {
                // Set the child's IsSelected property for display purposes
                // But don't set IsDirectlySelected to true
                child.SetIsSelectedSilently(isSelected);
                
                // Recursively set children selected state
                child.SetChildrenSelectedForDisplay(isSelected);
            }
        }
        
        /// <summary>
        /// Writes the backing field directly so the generated change hook is skipped, while
        /// SetProperty still raises PropertyChanged for the checkbox.
        /// </summary>
        private void SetIsSelectedSilently(bool value)
        {
            // Set IsSelected without triggering OnIsSelectedChanged
            SetProperty(ref _isSelected, value, nameof(IsSelected));
        }

        /// <summary>
        /// Recomputed recursively on every read, so cost grows with subtree size; an empty Children
        /// gives just Size.
        /// </summary>
        public long TotalSize => Size + Children.Sum(c => c.TotalSize);
        public long ScannedTotalSize { get; set; } // Total size of scanned folders, used for percentage calculation
        public double DisplayPercentage
        {
            get
            {
                // Uses only this folder's own Size, not TotalSize; a zero ScannedTotalSize yields
                // 0 instead of dividing by zero. Example: 50 of 200 bytes gives 25.
                if (ScannedTotalSize > 0)
                {
                    return (double)Size / ScannedTotalSize * 100;
                }
                return 0;
            }
        }
        /// <summary>
        /// Counts ancestors on each read: a root is 0, its child 1. A cycle in Parent links would
        /// loop forever.
        /// </summary>
        public int Level
        {
            get
            {
                var level = 0;
                var current = Parent;
                while (current != null)
                {
                    level++;
                    current = current.Parent;
                }
                return level;
            }
        }

        /// <summary>
        /// For a path ending in a separator, GetFileName returns an empty string, not null, so the
        /// fallback does not apply.
        /// </summary>
        public string Name => System.IO.Path.GetFileName(Path) ?? Path;
    }
}
