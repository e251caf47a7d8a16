using DiskSpaceCleaner.ViewModels;
using MahApps.Metro.Controls;

namespace DiskSpaceCleaner.Views
{
    /// <summary>
    /// Lets the user enter an activation key; closes itself once the key is accepted.
    /// </summary>
    public partial class ActivationPromptWindow : MetroWindow
    {
        public ActivationPromptWindow(ActivationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // ActivationResult is set just before IsActivating goes back to false.
            viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ActivationViewModel.IsActivating) && viewModel.ActivationResult == true)
                {
                    Close();
                }
            };
        }
    }
}
