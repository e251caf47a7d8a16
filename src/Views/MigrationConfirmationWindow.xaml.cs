using System.Windows;
using DiskSpaceCleaner.ViewModels;
using MahApps.Metro.Controls;

namespace DiskSpaceCleaner.Views
{
    public partial class MigrationConfirmationWindow : MetroWindow
    {
        /// <summary>
        /// This is null when DataContext is unset. A DataContext of any other type makes the cast
        /// throw.
        /// </summary>
        public MigrationConfirmationViewModel? ViewModel => (MigrationConfirmationViewModel?)DataContext;

        public MigrationConfirmationWindow()
        {
            InitializeComponent();

            Closing += Window_Closing;
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // 设置返回结果：使用DataContext中的ViewModel
            if (ViewModel != null)
            {
                // Setting DialogResult is only valid when the window was opened with ShowDialog.
                // Otherwise it throws.
                DialogResult = ViewModel.DialogResult;
            }
        }
    }
}
