// SCAFFOLD: replaced by the real windows.
using System.Windows;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Views
{
    public class CleanupConfirmationDialog : Window
    {
        public CleanupConfirmationDialog(List<CleanupItem> highRiskItems) { }
        public bool UserConfirmed { get; private set; }
    }

    public class MigrationFolderSelectionWindow : Window { }

    public class ActivationPromptWindow : Window { }
}
