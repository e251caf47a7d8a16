using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// One Auto Clean item: what it cleans, how risky it is, and the state of its last scan or
    /// cleanup.
    /// </summary>
    public partial class CleanupItem : ObservableObject
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public CleanupCategory Category { get; set; }
        public RiskLevel Risk { get; set; }
        public bool RequiresAdmin { get; set; }
        public bool RequiresReboot { get; set; }
        public bool IsSlow { get; set; }

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private long _estimatedSize;

        [ObservableProperty]
        private bool _isScanning;

        [ObservableProperty]
        private bool _isCleaning;

        [ObservableProperty]
        private string _statusMessage = string.Empty;

        public ObservableCollection<ScannedFile> ScannedFiles { get; } = new();
    }
}
