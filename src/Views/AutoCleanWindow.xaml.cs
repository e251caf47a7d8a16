using DiskSpaceCleaner.ViewModels;
using MahApps.Metro.Controls;

namespace DiskSpaceCleaner.Views
{
    /// <summary>
    /// Auto Clean window: the cleanup categories and items of an AutoCleanViewModel, with the
    /// commands to select, scan and clean them.
    /// </summary>
    public partial class AutoCleanWindow : MetroWindow
    {
        public AutoCleanWindow(AutoCleanViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
