/*
 * Backs the account settings dialog, combining the authorize-user and licence views with sign-out,
 * the current account, the product version and offline warnings. When the embedded authorize view
 * asks to close, it validates the licence for users signed in online and closes itself once a
 * valid licence is present. Connectivity changes rebuild the Alerts collection, which holds one
 * alert about remaining offline usages while offline.
 */
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Alerts;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dispatcher = EvveTra.Studio.HelpClasses.Dispatcher;

namespace EvveTra.Studio.ViewModels
{
    public class AccountSettingsViewModel : InfrastructureViewModel, IDialogViewModel
    {
        private readonly IUserContext _userContext;
        private readonly INetworkMonitor _networkMonitor;
        private readonly AuthorizationManager _authorizationManager;
        private readonly LicenseManager _licenseManager;

        public event DialogCloseRequested CloseRequested;
        public AuthorizeUserViewModel AuthorizeUserViewModel { get; }
        public LicenseSettingViewModel LicenseSettingViewModel { get; }

        public string Title { get; set; } = "Account Settings";
        public ObservableCollection<Alert> Alerts { get; set; } = new ObservableCollection<Alert>();

        /// <summary>
        /// Reports the embedded authorize view's result, or null when that view model is null.
        /// </summary>
        public bool? DialogResult => AuthorizeUserViewModel?.DialogResult;
        public string CurrentAccount => _userContext.Name;
        public string StudioVersion => Helpers.GetProductVersion();
        public bool IsAuthorized => _userContext.IsAuthorized;
        public bool IsOffline => !_networkMonitor.HasInternet;

        public ICommand SignOutCommand { get; private set; }

        public AccountSettingsViewModel(AuthorizeUserViewModel authorizeUserViewModel, LicenseSettingViewModel licenseSettingViewModel, IUserContext userContext,
            AuthorizationManager authorizationManager, LicenseManager licenseManager, INetworkMonitor networkMonitor)
        {
            AuthorizeUserViewModel = authorizeUserViewModel;
            LicenseSettingViewModel = licenseSettingViewModel;
            _userContext = userContext;
            _authorizationManager = authorizationManager;
            _licenseManager = licenseManager;
            _networkMonitor = networkMonitor;

            RegisterEvents();
            SetUpCommands();
            // Runs after the handlers are attached and adds an alert only when there is no
            // internet at construction.
            InitRemainingOfflineUsages();
        }

        private void InitRemainingOfflineUsages()
        {
            if (!_networkMonitor.HasInternet)
            {
                AddRemainingOfflineUsagesAlert();
            }
        }

        private void SetUpCommands()
        {
            // Signing out changes the account state, so the bound authorization flag and account
            // name are re-raised.
            SignOutCommand = new RelayCommand(() =>
            {
                _authorizationManager.SignOut();
                RaisePropertyChanged(nameof(IsAuthorized));
                RaisePropertyChanged(nameof(CurrentAccount));
            });
        }

        private void RegisterEvents()
        {
            AuthorizeUserViewModel.CloseRequested += AuthorizeUserViewModel_CloseRequested;
            _networkMonitor.InternetConnectivityChanged += NetWorkMonitor_InternetConnectivityChanged;
        }

        private async void AuthorizeUserViewModel_CloseRequested(IDialogViewModel viewModel)
        {
            // An offline user was let in on the licence saved at the last online sign-in; the
            // licence service is out of reach, so it is asked only for a user signed in online.
            if (_userContext.IsAuthorizedOffline)
            {
                CloseRequested?.Invoke(this);
            }
            else
            {
                await _licenseManager.ValidateUserLicense();
            }

            // Checked on both paths. After an online validation it decides whether the dialog
            // closes, and a user without a valid licence keeps the dialog open.
            if (_userContext.HasValidLicense)
            {
                CloseRequested?.Invoke(this);
            }

            // Raised whether or not the dialog closes, so the account name, authorization flag and
            // licence view reflect the new sign-in state.
            RaisePropertyChanged(nameof(IsAuthorized));
            RaisePropertyChanged(nameof(CurrentAccount));
            LicenseSettingViewModel.Refresh();
        }

        private void NetWorkMonitor_InternetConnectivityChanged(object sender, NetworkMonitorEventArgs e)
        {
            // The collection is emptied first, so regaining the connection removes the offline
            // alert and losing it leaves exactly one.
            Dispatcher.Invoke(() => { Alerts.Clear(); });
            if (!e.HasInternet)
            {
                Dispatcher.Invoke(() => { AddRemainingOfflineUsagesAlert(); });
            }

            RaisePropertyChanged(nameof(IsOffline));
        }

        /// <summary>
        /// Picks one of three alerts. With 3 usages left it adds a warning formatted with 3. With 0
        /// or fewer left and not authorized it adds a no-usage error. With 0 or fewer left but
        /// still authorized it adds a last-usage error.
        /// </summary>
        private void AddRemainingOfflineUsagesAlert()
        {
            if (_userContext.RemainingOfflineUsages > 0)
            {
                Alerts.Add(new Alert(AlertType.Warning, string.Format(CommonRes.RemainingOfflineUsages, _userContext.RemainingOfflineUsages)));
            }
            else if (!_userContext.IsAuthorized)
            {
                Alerts.Add(new Alert(AlertType.Error, CommonRes.NoRemainingOfflineUsage));
            }
            else
            {
                Alerts.Add(new Alert(AlertType.Error, CommonRes.LastOfflineUsage));
            }
        }
    }
}
