/*
 * Observable pair of a file path and its size, implementing INotifyPropertyChanged by hand.
 */
using System.ComponentModel;

namespace DiskSpaceCleaner.Models
{
    public class ScannedFile : INotifyPropertyChanged
    {
        private string _filePath;
        private long _fileSize;

        public string FilePath
        {
            get => _filePath;
            set
            {
                // Comparing first means that assigning the same path raises no event, so bound
                // views do not refresh needlessly.
                if (_filePath != value)
                {
                    _filePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }
        }

        public long FileSize
        {
            get => _fileSize;
            set
            {
                if (_fileSize != value)
                {
                    _fileSize = value;
                    OnPropertyChanged(nameof(FileSize));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing; being virtual, it lets a
            // subclass add work whenever a property changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
