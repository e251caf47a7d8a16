// SCAFFOLD: replaced by the real view model.
namespace DiskSpaceCleaner.ViewModels
{
    public partial class MigrationConfirmationViewModel : ViewModelBase
    {
        public bool? DialogResult { get; private set; }
    }
}
