using DiskSpaceCleaner.Services;

namespace DiskSpaceCleaner.Models
{
    /// <summary>
    /// Progress of a delete or move: the folder being handled and how many of the batch are done.
    /// </summary>
    public class FileOperationEventArgs : EventArgs
    {
        public OperationType OperationType { get; set; }
        public string CurrentPath { get; set; } = string.Empty;
        public int Completed { get; set; }
        public int Total { get; set; }
    }
}
