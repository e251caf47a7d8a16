using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DiskSpaceCleaner.Models.Api;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// The AI's migration suggestions and the drives they can go to, for MigrationConfirmationWindow.
    /// </summary>
    public partial class MigrationConfirmationViewModel : ViewModelBase
    {
        public ObservableCollection<MigrationItemViewModel> Items { get; }

        /// <summary>
        /// The ready fixed drives other than the system drive.
        /// </summary>
        public ObservableCollection<DriveInfoViewModel> Drives { get; }

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        private DriveInfoViewModel? _selectedDrive;

        /// <summary>
        /// True after Confirm, false after Cancel, null when the window was closed otherwise.
        /// </summary>
        public bool? DialogResult { get; private set; }

        public MigrationConfirmationViewModel(IEnumerable<MigrationItem> migrations, ISet<string> migratedPaths)
        {
            Items = new(migrations.Select(m => new MigrationItemViewModel
            {
                Path = m.Path,
                Size = m.Size,
                Reason = m.Reason,
                IsSelected = true,
                IsAlreadyMigrated = migratedPaths.Contains(m.Path)
            }));
            Drives = new(DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed && d.IsReady && !d.Name.StartsWith(MainViewModel.SystemDrive, StringComparison.OrdinalIgnoreCase))
                .Select(d => new DriveInfoViewModel
                {
                    DriveLetter = d.Name.TrimEnd('\\'),
                    AvailableSpace = d.AvailableFreeSpace,
                    TotalSize = d.TotalSize,
                    UsedSpace = d.TotalSize - d.AvailableFreeSpace
                }));
            SelectedDrive = Drives.FirstOrDefault();
        }

        [RelayCommand(CanExecute = nameof(CanConfirm))]
        private void Confirm() => Close(true);

        private bool CanConfirm() => SelectedDrive != null;

        [RelayCommand]
        private void Cancel() => Close(false);

        private void Close(bool result)
        {
            DialogResult = result;
            // Matching on DataContext closes only the window bound to this view model.
            Application.Current.Windows.OfType<Views.MigrationConfirmationWindow>()
                .FirstOrDefault(w => w.DataContext == this)?.Close();
        }
    }
}
