/*
 * Keeps an observable list of installed firmware bundles in step with a firmware manager, and
 * exposes the manager's active bundle as a bindable selection. Initialize rebuilds the list from
 * the manager's bundles. After that, the manager's install and uninstall events add or remove
 * single entries. Its active-change event re-raises SelectedFirmware, whose value lives only in
 * the manager. The configure command opens an installer dialog built from the same injected
 * services.
 */
#region Using Directives
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Services;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using NotificationService.Client;

#endregion

namespace EvveTra.Studio.ViewModels
{
    public class FirmwareSelectorViewModel : ViewModelBase
    {
        readonly IFirmwareManager _firmwareManager;
        readonly IEventAggregator _eventAggregator;
        readonly IDialogService _dialogService;
        readonly IReleaseNotesApi _releaseNotesApi;
        readonly IStorageAdapter _storageAdapter;
        readonly IStoragePaths _storagePaths;
        readonly IZipPackageAdapter _zipPackageAdapter;
        readonly INetworkMonitor _networkMonitor;

        public FirmwareSelectorViewModel(
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IReleaseNotesApi releaseNotesApi,
            IFirmwareManager firmwareManager,
            IStorageAdapter storageAdapter,
            IStoragePaths storagePaths,
            IZipPackageAdapter zipPackageAdapter,
            INetworkMonitor networkMonitor)
        {
            _firmwareManager = firmwareManager;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _releaseNotesApi = releaseNotesApi;
            _storageAdapter = storageAdapter;
            _storagePaths = storagePaths;
            _zipPackageAdapter = zipPackageAdapter;
            _networkMonitor = networkMonitor;

            // The collection is created once here and only cleared and refilled afterwards, so
            // bindings to this instance stay attached.
            this.FirmwareSourceCollection = new ObservableCollection<FirmwareBundle>();

            // These handlers are attached here and not detached anywhere in this class, so the
            // manager keeps a reference to this view model while the subscriptions last.
            _firmwareManager.OnFirmwareInstalled += FirmwareManager_OnFirmwareInstalled;
            _firmwareManager.OnFirmwareUnInstalled += FirmwareManager_OnFirmwareUnInstalled;
            _firmwareManager.OnActiveFirmwareChanged += FirmwareManager_OnActiveFirmwareChanged;
            SetUpCommands();
        }

        private void FirmwareManager_OnFirmwareUnInstalled(FirmwareBundle bundle)
        {
            // The Contains check skips bundles that are not listed, for example ones the Installed
            // filter kept out.
            if (this.FirmwareSourceCollection.Contains(bundle))
            {
                this.FirmwareSourceCollection.Remove(bundle);
            }
        }

        private void FirmwareManager_OnFirmwareInstalled(FirmwareBundle bundle)
        {
            // Only bundles that pass the Installed filter are added. Nothing checks for
            // duplicates, so an install event for a bundle already listed adds it a second time.
            if (IsFilterMatch(bundle))
            {
                FirmwareSourceCollection.Add(bundle);
            }
        }

        private void FirmwareManager_OnActiveFirmwareChanged(FirmwareBundle obj)
        {
            // SelectedFirmware has no backing field, so raising its change makes bindings read the
            // manager's active bundle again.
            RaisePropertyChanged("SelectedFirmware");
        }


        public ObservableCollection<FirmwareBundle> FirmwareSourceCollection { get; private set; }

        public FirmwareBundle SelectedFirmware
        {
            get { return _firmwareManager.ActiveFirmwareBundle; }
            // The setter raises no change notification itself. The view only sees the new value
            // once the manager reports OnActiveFirmwareChanged.
            set { _firmwareManager.ChangeActiveFirmware(value); }
        }

        public ICommand ConfigureFirmwaresCommand { get; private set; }

        private void SetUpCommands()
        {
            ConfigureFirmwaresCommand = new RelayCommand(this.ConfigureFirmwares);
        }

        private void ConfigureFirmwares()
        {
            _dialogService.ShowDialog(new FirmwareInstallerViewModel(_eventAggregator, _releaseNotesApi,
                    _firmwareManager, _storageAdapter, _storagePaths, _zipPackageAdapter, _networkMonitor, _dialogService), false);
        }

        private static bool IsFilterMatch(FirmwareBundle bundle)
        {
            // This is the single filter shared by Initialize and the install handler. A bundle
            // qualifies only if its Installed flag is set at the moment of the check.
            return bundle.Installed;
        }

        public void Initialize()
        {
            // Clearing first makes repeated calls rebuild the list instead of appending to it.
            // Entries keep the order of the manager's FirmwareBundles.
            FirmwareSourceCollection.Clear();
            foreach (var b in _firmwareManager.FirmwareBundles)
            {
                if (IsFilterMatch(b))
                {
                    FirmwareSourceCollection.Add(b);
                }
            }
        }
    }
}
