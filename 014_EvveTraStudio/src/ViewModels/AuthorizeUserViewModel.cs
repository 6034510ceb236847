/*
 * A sign-in dialog view model. The view binds UserName and Password, and AuthorizeCommand runs
 * Authorize. Authorize signs in through the authorization manager, broadcasts a
 * user-context-changed message, sets DialogResult to true and raises CloseRequested. If anything
 * throws, it shows an error alert and the dialog stays open. UserName is filled lazily from the
 * last used name, and ForgotPasswordUrl is picked from the configured target environment.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Resources;
using EvveTra.Studio.Services;
using EvveTra.Wpf.Controls.Alerts;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels
{
    public class AuthorizeUserViewModel : InfrastructureViewModel, IDialogViewModel
    {
        public event DialogCloseRequested? CloseRequested;

        public ObservableCollection<Alert> Alerts { get; set; } = new ObservableCollection<Alert>();

        private readonly AuthorizationManager _authorizationManager;
        private readonly Settings _settings;
        private string? _userName;
        private string? _password;
        private string? _title;

        public AuthorizeUserViewModel(AuthorizationManager authorizationManager, Settings settings)
        {
            _authorizationManager = authorizationManager;
            _title = AuthorizeUserRes.Title;
            _settings = settings;
            SetupCommands();
        }

        public ICommand? AuthorizeCommand { get; private set; }

        public ICommand? NavigateToUrlCommand { get; private set; }
        public string? Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string? UserName
        {
            get
            {
                // The last user name is fetched only while the field is null. Setting UserName to
                // null makes the next read fetch it again.
                if (_userName == null) _userName = _authorizationManager.GetLastUserName();
                return _userName;
            }

            set
            {
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public string? Password
        {
            get => _password;

            set
            {
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public bool? DialogResult { get; set; }

        public string ForgotPasswordUrl => GetForgotPasswordUrl();

        /// <summary>
        /// This is async void, so callers cannot await it. Failures from SignIn are handled by the
        /// catch below. Alerts are cleared first, so only the outcome of the current attempt is
        /// shown.
        /// </summary>
        public async void Authorize()
        {
            Alerts.Clear();

            try
            {
                await _authorizationManager.SignIn(UserName, Password);

                // The context-changed message goes out before DialogResult is set and the close is
                // requested.
                SendMessage(new Messages.UserContextChangedMessage());

                DialogResult = true;
                CloseRequested?.Invoke(this);
            }
            catch (Exception)
            {
                // Every exception type produces the same generic alert, and the exception details
                // are not kept.
                Alerts.Add(new Alert(AlertType.Error, AuthorizeUserRes.FailedToSignIn));
            }
        }

        private void SetupCommands()
        {
            AuthorizeCommand = new RelayCommand(Authorize);

            // The command parameter is taken as the address to open in the browser.
            NavigateToUrlCommand = new RelayCommand<string>(url => OpenUrlHelper.OpenBrowser(url));
        }

        private string GetForgotPasswordUrl()
        {
            // Any environment value not listed falls back to the same address as Production.
            return _settings.ExternalTargetEnvironment switch
            {
                TargetEnvironment.Local => "https://localhost:44340/Account/ForgotPassword",
                TargetEnvironment.Test => "https://auth-dev.example/Account/ForgotPassword",
                TargetEnvironment.Staging => "https://id-test.example/Account/ForgotPassword",
                TargetEnvironment.Production => "https://id.example/Account/ForgotPassword",
                _ => "https://id.example/Account/ForgotPassword",
            };
        }
    }
}
