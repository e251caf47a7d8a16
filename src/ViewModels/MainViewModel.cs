// SCAFFOLD: replaced by the real view model.
using System.Collections;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using DiskSpaceCleaner.Models;

namespace DiskSpaceCleaner.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        public ObservableCollection<FolderInfo> ScannedFolders { get; } = new();
        public ObservableCollection<FolderContentItem> FolderContentItems { get; } = new();
        public IList? SelectedContentItems { get; set; }
        public string? SelectedFolderPath { get; private set; }

        [RelayCommand]
        private void SelectFolderForChart(FolderInfo folder) => throw new NotImplementedException();

        public Task LoadFolderContentAsync(FolderInfo folder) => throw new NotImplementedException();

        public void SortByColumn(string column) => throw new NotImplementedException();
    }
}
