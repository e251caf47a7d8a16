// SCAFFOLD: replaced by the real dialog (CleanupConfirmationDialog.xaml and .xaml.cs).
using System.Windows;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.Views
{
    public class CleanupConfirmationDialog : Window
    {
        public CleanupConfirmationDialog(List<CleanupItem> highRiskItems) { }
        public bool UserConfirmed { get; private set; }
    }
}
