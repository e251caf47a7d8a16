namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Service for showing dialogs and windows.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows folder browser dialog.
        /// </summary>
        string? ShowFolderBrowserDialog(string title);

        /// <summary>
        /// Shows settings window.
        /// </summary>
        void ShowSettingsWindow();
    }
}
