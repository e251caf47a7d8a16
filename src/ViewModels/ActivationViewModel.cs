/*
 * Handles the activation dialog. The entered key goes to
 * SecureActivationService.AttemptActivationAsync, and the outcome is reported through a localized
 * status message and the ActivationResult flag. The command runs only while the key has
 * non-whitespace text and no attempt is in progress.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DiskSpaceCleaner.Services;
using DiskSpaceCleaner.Resources.Localization;
using System;
using System.Threading.Tasks;

namespace DiskSpaceCleaner.ViewModels
{
    public partial class ActivationViewModel : ViewModelBase
    {
        private readonly SecureActivationService _activationService;

        /// <summary>
        /// NotifyCanExecuteChangedFor makes the command re-check CanActivate whenever ActivationKey
        /// changes, so it becomes enabled as soon as text is typed.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
        private string _activationKey = string.Empty;

        [ObservableProperty]
        private string _statusMessage = string.Empty;

        [ObservableProperty]
        private bool _isActivating;

        /// <summary>
        /// Stays null until an attempt completes, then holds true or false.
        /// </summary>
        public bool? ActivationResult { get; private set; }

        public ActivationViewModel(SecureActivationService activationService)
        {
            _activationService = activationService;
        }

        [RelayCommand(CanExecute = nameof(CanActivate))]
        private async Task ActivateAsync()
        {
            // CanActivate also reads this flag, and it is cleared only after the result has been
            // stored.
            IsActivating = true;
            StatusMessage = LocalizationManager.Instance.GetString("ActivationViewModel_VerifyingKey");

            bool success = await _activationService.AttemptActivationAsync(ActivationKey);

            if (success)
            {
                StatusMessage = LocalizationManager.Instance.GetString("ActivationViewModel_ActivationSuccess");
                ActivationResult = true;
            }
            else
            {
                StatusMessage = LocalizationManager.Instance.GetString("ActivationViewModel_ActivationFailed");
                ActivationResult = false;
            }
            
            IsActivating = false;
        }

        private bool CanActivate() => !string.IsNullOrWhiteSpace(ActivationKey) && !IsActivating;
    }
}
