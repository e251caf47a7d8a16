using System.Windows;
using CommunityToolkit.Mvvm.Input;
using DiskSpaceCleaner.Models.Api;
using DiskSpaceCleaner.Resources.Localization;
using DiskSpaceCleaner.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// The main window's commands that ask the user or open a window; the work itself is done by
    /// the methods of MainViewModel.cs.
    /// </summary>
    public partial class MainViewModel
    {
        [RelayCommand]
        private void Browse()
        {
            if (PickFolder("Choose a folder or drive to scan") is { } path)
            {
                ScanPath = path;
            }
        }

        [RelayCommand]
        private async Task DeleteAsync()
        {
            // CheckedFoldersOrHint has already set the status hint when it returns null.
            if (CheckedFoldersOrHint() is not { } folders) return;
            // Each checked path goes on its own line, so the user sees exactly what will be
            // removed.
            var question = $"Delete these {folders.Count} folders and everything in them?\n\n{string.Join("\n", folders.Select(f => f.Path))}";
            if (MessageBox.Show(question, "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                await DeleteFoldersAsync(folders);
            }
        }

        [RelayCommand]
        private async Task MoveAsync()
        {
            // The target is asked for only when folders are checked; cancelling the picker does
            // nothing.
            if (CheckedFoldersOrHint() is { } folders && PickFolder("Choose where to move the checked folders") is { } target)
            {
                await MoveFoldersAsync(folders, target);
            }
        }

        [RelayCommand]
        private void OpenAutoClean()
        {
            // App.ServiceProvider must be set before this command runs.
            var window = App.ServiceProvider!.GetRequiredService<AutoCleanWindow>();
            // With an owner, the modal window stays above the main window; ShowDialog blocks until
            // it closes.
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        /// <summary>
        /// Asks for the folder groups, has the AI suggest what to move, lets the user confirm the
        /// items and the target drive, then moves the chosen items not moved before.
        /// </summary>
        [RelayCommand]
        private async Task AIMigrationAsync()
        {
            var selection = new MigrationFolderSelectionViewModel();
            new MigrationFolderSelectionWindow { DataContext = selection, Owner = Application.Current.MainWindow }.ShowDialog();
            // Closing the selection window without confirming ends the command here.
            if (!selection.DialogResult) return;

            // Only the ticked groups are kept, by these names; if none are ticked, an empty list
            // is still sent.
            var groups = new[]
            {
                (selection.ScanProgramFiles, "ProgramFiles"),
                (selection.ScanProgramFilesX86, "ProgramFilesX86"),
                (selection.ScanAppDataLocal, "AppDataLocal"),
                (selection.ScanAppDataLocalLow, "AppDataLocalLow"),
                (selection.ScanAppDataRoaming, "AppDataRoaming")
            }.Where(g => g.Item1).Select(g => g.Item2).ToList();
            var (response, migrated) = await AnalyzeMigrationAsync(groups);
            // No answer, or no suggestions, ends the command without a status message.
            if (response == null || response.Migrations.Count == 0) return;

            var confirmation = new MigrationConfirmationViewModel(response.Migrations, migrated);
            new MigrationConfirmationWindow { DataContext = confirmation, Owner = Application.Current.MainWindow }.ShowDialog();
            // Both closing without confirming and confirming without a drive count as cancelled.
            if (confirmation.DialogResult != true || confirmation.SelectedDrive is not { } drive)
            {
                StatusMessage = LocalizationManager.Instance.GetString("MainViewModel_MigrationCancelled");
                return;
            }
            // Items already migrated are skipped even when selected; the target is the root of the
            // chosen drive.
            await MigrateToDriveAsync(
                confirmation.Items.Where(i => i.IsSelected && !i.IsAlreadyMigrated).Select(i => new MigrationItem { Path = i.Path, Reason = i.Reason, Size = i.Size }),
                drive.DriveLetter + "\\");
        }

        private List<Models.FolderInfo>? CheckedFoldersOrHint()
        {
            var folders = GetCheckedFolders();
            if (folders.Count > 0) return folders;
            StatusMessage = "Check the folders first";
            return null;
        }

        private static string? PickFolder(string title)
        {
            var dialog = new OpenFolderDialog { Title = title };
            // ShowDialog gives null or false when the user cancels, so only a confirmed choice
            // returns a path.
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }
    }
}
