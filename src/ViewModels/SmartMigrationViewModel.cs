/*
 * Defines observable view models for moving folders elsewhere: one per folder item, a drive
 * summary that formats byte counts for display, and a dialog model for choosing which folder
 * groups to scan. The fields get change-notifying properties generated by the CommunityToolkit
 * attributes, so bound controls follow them. The dialog model records the user's choice in
 * DialogResult and then closes the folder-selection window whose DataContext is that instance.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// Represents a single migration item (folder to move)
    /// </summary>
    public partial class MigrationItemViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _path = string.Empty;

        [ObservableProperty]
        private long _size;

        [ObservableProperty]
        private string _reason = string.Empty;

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private bool _isAlreadyMigrated;
    }

    /// <summary>
    /// Represents drive information for migration
    /// </summary>
    public partial class DriveInfoViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _driveLetter = string.Empty;

        [ObservableProperty]
        private long _availableSpace;

        [ObservableProperty]
        private long _totalSize;

        [ObservableProperty]
        private long _usedSpace;

        /// <summary>
        /// Ten spaces separate the letter from the used/total pair; for example "C:" with 500 GiB
        /// used of 1 TiB reads "C:          (500 GB/1 TB)".
        /// </summary>
        public string DisplayText => $"{DriveLetter}{new string(' ', 10)}({FormatSize(UsedSpace)}/{FormatSize(TotalSize)})";

        private string FormatSize(long size)
        {
            if (size < 0) return "N/A";
            if (size == 0) return "0 B";
            
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            // Order is the largest power of 1024 not above the size; 1536 gives order 1 and "1.5
            // KB".
            int order = Convert.ToInt32(Math.Floor(Math.Log(size, 1024)));
            double scaledSize = Math.Round(size / Math.Pow(1024, order), 1);
            
            return $"{scaledSize} {sizes[order]}";
        }
    }

    /// <summary>
    /// ViewModel for migration folder selection dialog
    /// </summary>
    public partial class MigrationFolderSelectionViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _scanProgramFiles = true;

        [ObservableProperty]
        private bool _scanProgramFilesX86 = true;

        [ObservableProperty]
        private bool _scanAppDataLocal = false;

        [ObservableProperty]
        private bool _scanAppDataLocalLow = false;

        [ObservableProperty]
        private bool _scanAppDataRoaming = false;

        public bool DialogResult { get; set; } = false;

        [RelayCommand]
        private void Confirm()
        {
            // Confirming with every scan option off only shows a warning and keeps the dialog
            // open, so a confirmed dialog has at least one folder group chosen.
            if (!ScanProgramFiles && !ScanProgramFilesX86 && !ScanAppDataLocal && !ScanAppDataLocalLow && !ScanAppDataRoaming)
            {
                System.Windows.MessageBox.Show("Please select at least one folder to scan.", "Migration Folder Selection", 
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            
            // Set before closing so code reading DialogResult after the window closes sees true.
            DialogResult = true;
            
            // Find and close the dialog window
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Matching on DataContext closes only the window bound to this instance; if none
                // matches, nothing is closed.
                var window = System.Windows.Application.Current.Windows.OfType<Views.MigrationFolderSelectionWindow>()
                    .FirstOrDefault(w => w.DataContext == this);
                window?.Close();
            });
        }

        [RelayCommand]
        private void Cancel()
        {
            // Cancel closes without checking the options and leaves DialogResult false.
            DialogResult = false;
            
            // Find and close the dialog window
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var window = System.Windows.Application.Current.Windows.OfType<Views.MigrationFolderSelectionWindow>()
                    .FirstOrDefault(w => w.DataContext == this);
                window?.Close();
            });
        }
    }
}
