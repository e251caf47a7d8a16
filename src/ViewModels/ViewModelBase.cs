using CommunityToolkit.Mvvm.ComponentModel;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// Base class of the view models: property change notification.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
