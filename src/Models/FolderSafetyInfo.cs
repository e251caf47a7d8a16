/*
 * Observable record pairing a folder name with a SafetyLevel and a text description; each setter
 * goes through SetProperty, which raises PropertyChanged only when the new value differs.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DiskSpaceCleaner.Models
{
    public class FolderSafetyInfo : ObservableObject
    {
        private string _folderName = string.Empty;
        
        /// <summary>
        /// Required is checked only by a validator; the setter itself accepts an empty string.
        /// </summary>
        [Required(ErrorMessage = "Folder name cannot be empty.")]
        public string FolderName
        {
            get => _folderName;
            set => SetProperty(ref _folderName, value);
        }
        
        private SafetyLevel _safetyLevel;
        
        public SafetyLevel SafetyLevel
        {
            get => _safetyLevel;
            set => SetProperty(ref _safetyLevel, value);
        }
        
        private string _description = string.Empty;
        
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
    }
}
