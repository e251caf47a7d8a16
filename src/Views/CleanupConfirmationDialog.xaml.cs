using System.Windows;
using DiskSpaceCleaner.Models;
using MahApps.Metro.Controls;

namespace DiskSpaceCleaner.Views
{
    /// <summary>
    /// Asks before high-risk items are cleaned. UserConfirmed is true only after the confirm
    /// button; closing the dialog any other way counts as a refusal.
    /// </summary>
    public partial class CleanupConfirmationDialog : MetroWindow
    {
        public bool UserConfirmed { get; private set; }

        public CleanupConfirmationDialog(List<CleanupItem> highRiskItems)
        {
            InitializeComponent();
            ItemsList.ItemsSource = highRiskItems;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            UserConfirmed = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
