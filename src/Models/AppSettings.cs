/*
 * Holds the minimum folder size, in bytes, as an observable setting.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DiskSpaceCleaner.Models
{
    public class AppSettings : ObservableObject
    {
        /// <summary>
        /// 104857600 bytes is 100 MB (100 × 1024 × 1024); the Range attribute acts only when
        /// validation runs, not inside the setter.
        /// </summary>
        private long _minFolderSizeThreshold = 104857600;
        
        [Range(1024 * 1024, long.MaxValue, ErrorMessage = "Minimum folder size must be at least 1 MB.")]
        public long MinFolderSizeThreshold
        {
            get => _minFolderSizeThreshold;
            set => SetProperty(ref _minFolderSizeThreshold, value);
        }
    }
}
