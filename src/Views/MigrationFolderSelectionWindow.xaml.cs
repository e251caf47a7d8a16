using MahApps.Metro.Controls;

namespace DiskSpaceCleaner.Views
{
    /// <summary>
    /// Asks which folder groups AI Migration scans. The caller sets a
    /// MigrationFolderSelectionViewModel as DataContext; its commands close the window.
    /// </summary>
    public partial class MigrationFolderSelectionWindow : MetroWindow
    {
        public MigrationFolderSelectionWindow()
        {
            InitializeComponent();
        }
    }
}
