// SCAFFOLD: replaced by the real window (AutoCleanWindow.xaml and .xaml.cs).
using System.Windows;
using DiskSpaceCleaner.ViewModels;

namespace DiskSpaceCleaner.Views
{
    public class AutoCleanWindow : Window
    {
        public AutoCleanWindow(AutoCleanViewModel viewModel) { DataContext = viewModel; }
    }
}
