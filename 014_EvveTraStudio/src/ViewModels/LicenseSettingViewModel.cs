/*
 * Shows the signed-in user's license state. Every property is read live from IUserContext, so
 * refreshing only means raising change notifications. A refresh happens on a
 * UserContextChangedMessage, after the update check completes, or when Refresh is called.
 * Requesting a license asks the LicenseManager for a URL and opens it in the browser.
 */
using System;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Resources;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using EvveTra.Studio.Infrastructure;
using System.ComponentModel;
using AuthorizationService.Contract;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using NotificationService.Contract;
using LicenseManager = EvveTra.Studio.Services.LicenseManager;

namespace EvveTra.Studio.ViewModels
{
    public class LicenseSettingViewModel : ViewModelBase
    {
        private readonly LicenseManager _licenseManager;
        private readonly IUserContext _userContext;
        private readonly IEventAggregator _eventAggregator;

        public ICommand RequestLicenseCommand { get; private set; }
        public ICommand CheckForUpdatedLicenseCommand { get; private set; }

        public string CurrentAccount
        {
            get { return _userContext.Name; }
        }

        public bool HasLicense
        {
            // False when no license info is present.
            get { return _userContext.LicenseInfo != null && _userContext.LicenseInfo.HasLicense; }
        }

        public bool HasValidLicense
        {
            get { return _userContext.HasValidLicense; }
        }

        public bool HasExpirationDate
        {
            // A null LicenseInfo also gives false here.
            get { return _userContext.LicenseInfo?.ExpirationDate != null; }
        }

        public DateTime? ExpirationDate
        {
            get { return _userContext.LicenseInfo?.ExpirationDate; }
        }

        public bool IsPendingApproval
        {
            // With no license info the comparison is null against Requested, which is false;
            // IsRejected works the same way.
            get { return _userContext.LicenseInfo?.Status == LicenseStatus.Requested; }
        }

        public bool IsRejected
        {
            get { return _userContext.LicenseInfo?.Status == LicenseStatus.Rejected; }
        }
        
        public LicenseSettingViewModel(LicenseManager licenseManager, IUserContext userContext, IEventAggregator eventAggregator)
        {
            _licenseManager = licenseManager;
            _userContext = userContext;
            _eventAggregator = eventAggregator;
            SetUpCommands();
            RegisterEvents();
            
        }

        private void RegisterEvents()
        {
            // Any change of user context re-reads every license property, including the account
            // name.
            _eventAggregator.Subscribe((UserContextChangedMessage obj) =>
            {
                RefreshLicenseInfo();
            });
        }

        private void SetUpCommands()
        {
            // The async lambda runs as a fire-and-forget action; the browser opens only once the
            // URL has arrived.
            RequestLicenseCommand = new RelayCommand(async () =>
            {
                var url = await _licenseManager.UserLicenseRequestUrl();
                OpenUrlHelper.OpenBrowser(url);
            });

            CheckForUpdatedLicenseCommand = new RelayCommand(async () =>
            {
                // The refresh waits for validation to finish, so the properties read the updated
                // user context.
                await _licenseManager.ValidateUserLicense();
                RefreshLicenseInfo();

            });
        }

        public void Refresh()
        {
            RefreshLicenseInfo();
        }

        /// <summary>
        /// These string names must match the property names exactly, or bindings will not update.
        /// </summary>
        private void RefreshLicenseInfo()
        {
            RaisePropertyChanged("HasLicense");
            RaisePropertyChanged("HasValidLicense");
            RaisePropertyChanged("HasExpirationDate");
            RaisePropertyChanged("ExpirationDate");
            RaisePropertyChanged("IsPendingApproval");
            RaisePropertyChanged("IsRejected");
            RaisePropertyChanged("CurrentAccount");
        }
    }
}
