/*
 * Supplies the account line of the UI: the signed-in user's name with an online or offline mark,
 * the connection state, and a command that opens the account settings dialog. It listens to the
 * network monitor's PropertyChanged and re-raises UserDescription and IsOnline when HasInternet
 * changes. After the settings dialog returns, it shuts the application down if a session that is
 * not authorized offline has lost its authorization or licence.
 */
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels
{
    public class AccountInfoViewModel : InfrastructureViewModel
    {
        private readonly INetworkMonitor _networkMonitor;
        private readonly IUserContext _userContext;
        private readonly IDialogService _dialogService;
        private readonly AccountSettingsViewModel _accountSettingsViewModel;

        public ICommand AccountSettingsCommand { get; private set; }

        public string UserDescription => GetUserDescription();
        public bool IsOnline => _networkMonitor.HasInternet;

        public AccountInfoViewModel(INetworkMonitor networkMonitor, IUserContext userContext, IDialogService dialogService, AccountSettingsViewModel accountSettingsViewModel)
        {
            _networkMonitor = networkMonitor;
            _userContext = userContext;
            _dialogService = dialogService;
            _accountSettingsViewModel = accountSettingsViewModel;

            SetUpCommands();
            RegisterEvents();
        }

        private void SetUpCommands()
        {
            AccountSettingsCommand = new RelayCommand(ShowAccountSettings);
        }

        private void RegisterEvents()
        {
            _networkMonitor.PropertyChanged += NetworkMonitor_PropertyChanged;
        }

        private void NetworkMonitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(INetworkMonitor.HasInternet))
            {
                RefreshProperties();
            }
        }

        private void RefreshProperties()
        {
            RaisePropertyChanged(nameof(UserDescription));
            RaisePropertyChanged(nameof(IsOnline));
        }

        /// <summary>
        /// Rebuilt on each read. A user named N gives "N (Online)" or "N (Offline)", and with no
        /// name the result is empty whatever the connection.
        /// </summary>
        private string GetUserDescription()
        {
            if (_userContext.Name != null)
                return $"{_userContext.Name}{(_networkMonitor.HasInternet ? " (Online)" : " (Offline)")}";
            return "";
        }

        private void ShowAccountSettings()
        {
            _dialogService.ShowDialog(_accountSettingsViewModel, false);

            // On Settings was canceled the user is still authorized but already shut down studio.
            if (!_userContext.IsAuthorizedOffline)
            {
                if (!_userContext.IsAuthorized || !_userContext.HasValidLicense)
                {
                    Application.Current.Shutdown();
                }
            }

            // Sign-in or sign-out in the dialog may have changed the name, so both bound
            // properties are re-raised.
            RefreshProperties();
        }
    }
}
