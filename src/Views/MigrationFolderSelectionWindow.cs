// SCAFFOLD: replaced by the real window (MigrationFolderSelectionWindow.xaml and .xaml.cs).
using System.Windows;

namespace DiskSpaceCleaner.Views
{
    public class MigrationFolderSelectionWindow : Window { }
}
