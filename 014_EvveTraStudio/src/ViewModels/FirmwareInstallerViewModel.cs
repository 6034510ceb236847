/*
 * Dialog view model that lists the firmware bundles known to the firmware manager, installs or
 * uninstalls them one at a time, and imports a local .efp package. Initialize fills
 * AvailableFirmwares newest first by semantic version and loads one release note. Each command
 * sets IsBusy while it runs, and failures become error notifications on the event aggregator
 * instead of propagating. Install, uninstall and import update both the bundle and the firmware
 * manager, so the rebuilt list stays consistent with what was done. Every connectivity change
 * rebuilds the list on the dispatcher, and the list replaces earlier item view models with new
 * ones.
 */
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Resources;
using EvveTra.Studio.Services;
using NotificationService.Client;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Windows.Core.Commands;
using System;

namespace EvveTra.Studio.ViewModels
{
    public class FirmwareInstallerViewModel : InfrastructureViewModel, IDialogViewModel
    {
        /// <summary>
        /// Backing field for IsBusy; every command path resets it to false in a finally block, so
        /// an error never leaves the dialog busy.
        /// </summary>
        bool _isBusy;
        public event DialogCloseRequested CloseRequested;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFirmwareManager _firmwareManager;
        private readonly IStorageAdapter _storageAdapter;
        private readonly IZipPackageAdapter _zipPackageAdapter;
        private readonly IStoragePaths _storagePaths;
        private readonly INetworkMonitor _networkMonitor;

        public ObservableCollection<InstalledFirmwareViewModel> AvailableFirmwares { get; }
        string IDialogViewModel.Title => FirmwareInstallerRes.Title;

        const string _releaseNoteSystemString = "SwitchingFirmware";
        public IAsyncCommand<InstalledFirmwareViewModel> ToggleInstallationCommand { get; private set; }
        public IAsyncCommand ImportFirmwareCommand { get; private set; }
        public ReleaseNotesViewModel ReleaseNotesVm { get; private set; }
        public string ReleaseNoteContent { get; set; }
        public FirmwareInstallerViewModel(IEventAggregator eventAggregator, IReleaseNotesApi releaseNotesApi,
            IFirmwareManager firmwareManager, IStorageAdapter storageAdapter, IStoragePaths storagePaths,
            IZipPackageAdapter zipPackageAdapter, INetworkMonitor networkMonitor, IDialogService dialogService)
        {
            _eventAggregator = eventAggregator;
            _firmwareManager = firmwareManager;
            _storageAdapter = storageAdapter;
            _zipPackageAdapter = zipPackageAdapter;
            _storagePaths = storagePaths;
            _networkMonitor = networkMonitor;

            // Created here but not loaded until Initialize or a connectivity change calls
            // LoadReleaseNotes.
            ReleaseNotesVm = new ReleaseNotesViewModel(releaseNotesApi, networkMonitor, dialogService, _releaseNoteSystemString);
            AvailableFirmwares = new ObservableCollection<InstalledFirmwareViewModel>();
            SetUpCommands();
            // The handler reacts to both gaining and losing connectivity, not only to going
            // online.
            _networkMonitor.InternetConnectivityChanged += NetworkMonitor_InternetConnectivityChanged;
        }


        public bool? DialogResult { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// The list is built synchronously before the release-note load is awaited, so a
        /// release-note failure still leaves the list filled while reporting InitializationFailed.
        /// </summary>
        public async Task Initialize()
        {
            IsBusy = true;
            try
            {
                InitAvailableFirmwares();
                await LoadReleaseNotes(count: 1);
            }
            catch (Exception ex)
            {
                _eventAggregator.Publish(new NotificationMessage
                {
                    Message = FirmwareInstallerRes.InitializationFailed + "\r\n" + ex.Message,
                    Severity = Severity.Error,
                    Exception = ex
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private Task LoadReleaseNotes(int? count = 1)
        {
            return ReleaseNotesVm.Initialize(count);
        }

        private void InitAvailableFirmwares()
        {
            AvailableFirmwares.Clear();

            // SortOrderComparer ranks a prerelease below its release, so for example 2.0.0,
            // 2.0.0-beta and 1.9.0 appear in that order.
            var bundles = _firmwareManager.FirmwareBundles.OrderByDescending(x => x.Version, Semver.SemVersion.SortOrderComparer);

            // Picks the highest version with an empty prerelease tag; from 2.1.0-rc1, 2.0.0 and
            // 1.9.0 it picks 2.0.0. If every bundle is a prerelease it is null and no item is
            // flagged.
            var firstOfficialRelease = _firmwareManager.FirmwareBundles.OrderByDescending(fw => fw.Version, Semver.SemVersion.SortOrderComparer)
                                     .FirstOrDefault(f => string.IsNullOrWhiteSpace(f.Version.Prerelease));

            foreach (var firmware in bundles)
            {
                AddAvailableFirmware(firmware, firstOfficialRelease?.Version == firmware.Version);
            }
        }

        /// <summary>
        /// When first is true the item goes to the top regardless of its version. Import uses this
        /// so a new bundle is visible immediately.
        /// </summary>
        private void AddAvailableFirmware(FirmwareBundle bundle, bool isLatestOfficialRelease, bool first = false)
        {
            // create the VM
            InstalledFirmwareViewModel itemToInsert = InstalledFirmwareViewModel.FromFirmwareBundle(bundle, isLatestOfficialRelease);

            // add it to the list
            if (first)
            {
                AvailableFirmwares.Insert(0, itemToInsert);
            }
            else
            {
                AvailableFirmwares.Add(itemToInsert);
            }
        }

        private async Task ToggleInstallation(InstalledFirmwareViewModel firmware)
        {
            try
            {
                IsBusy = true;
                // Only UnInstalled triggers an install. Every other status takes the uninstall
                // branch.
                if (firmware.InstallationStatus == InstallFirmwareStatus.UnInstalled)
                {
                    // The transitional status is set before the await so the row shows progress.
                    // If Install throws, the manager is not told, and the status stays Installing
                    // with HasFailure set.
                    firmware.InstallationStatus = InstallFirmwareStatus.Installing;
                    await firmware.FirmwareBundle.Install();
                    _firmwareManager.FirmwareInstalled(firmware.FirmwareBundle);
                    firmware.InstallationStatus = InstallFirmwareStatus.Installed;
                }
                else
                {
                    firmware.InstallationStatus = InstallFirmwareStatus.Uninstalling;
                    // UnInstall is called without awaiting, so the manager is informed right after
                    // it returns.
                    firmware.FirmwareBundle.UnInstall();
                    _firmwareManager.FirmwareUnInstalled(firmware.FirmwareBundle);
                    firmware.InstallationStatus = InstallFirmwareStatus.UnInstalled;
                    // Unpublished bundles are dropped from the list after uninstall. Published
                    // ones stay with status UnInstalled and can be installed again.
                    if (!firmware.FirmwareBundle.Published)
                    {
                        AvailableFirmwares.Remove(firmware);
                    }
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.Publish(new NotificationMessage
                {
                    Message = FirmwareInstallerRes.ErrorInstalling + "\r\n" + ex.Message,
                    Severity = Severity.Error,
                    Exception = ex
                });
                firmware.HasFailure = true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ImportFirmware()
        {
            // IsBusy is set before the try, but the finally still clears it when the user cancels
            // and the method returns early.
            IsBusy = true;
            try
            {
                string localFile;
                if (!GetLocalFile(out localFile))
                {
                    return;
                }

                string fileName = Path.GetFileName(localFile);
                // An invalid name throws an IOException, which the catch below reports as an
                // Import Failed notification.
                if (!FirmwareBundle.IsValidBundleName(fileName))
                {
                    // The second placeholder of the resource message receives the expected
                    // extension.
                    string error = string.Format(FirmwareInstallerRes.InvalidBundleFileName, fileName, "efp");
                    throw new IOException(error);
                }

                var version = FirmwareBundle.GetVersionFromBundleName(fileName);
                // The version is parsed from the file name. The bundle is registered with the
                // manager and listed only after Install succeeds, so a failed install adds
                // nothing.
                var bundle = new LocalFirmwareBundle(version, _storageAdapter, _storagePaths, localFile, _zipPackageAdapter);
                await bundle.Install();
                _firmwareManager.FirmwareInstalled(bundle);
                // Imported bundles are never flagged as the latest official release.
                AddAvailableFirmware(bundle, false, true);
            }
            catch (Exception ex)
            {
                _eventAggregator.Publish(new NotificationMessage
                {
                    Message = "Import Failed\r\n" + ex.Message,
                    Severity = Severity.Error,
                    Exception = ex
                });
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Returns false and leaves filename null when ShowDialog returns false or null, which
        /// happens when the dialog is cancelled or closed.
        /// </summary>
        private static bool GetLocalFile(out string filename)
        {
            filename = null;
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".efp";
            dlg.Filter = "EvveTra Firmware Package (*.efp)|*.efp";

            // Display OpenFileDialog by calling ShowDialog method
            var result = dlg.ShowDialog();

            if (result == true)
            {
                filename = dlg.FileName;
                return true;
            }
            return false;
        }

        private void SetUpCommands()
        {
            // An installed item can always be toggled to uninstall it. An uninstalled item can be
            // toggled only while the network monitor reports internet.
            ToggleInstallationCommand = new AsyncCommand<InstalledFirmwareViewModel>(ToggleInstallation,
                fw => fw.IsInstalled || _networkMonitor.HasInternet);
            ImportFirmwareCommand = new AsyncCommand(ImportFirmware);
        }
        /// <summary>
        /// This is async void because it is an event handler. Exceptions thrown by the
        /// release-notes load are published as a notification.
        /// </summary>
        private async void NetworkMonitor_InternetConnectivityChanged(object sender, NetworkMonitorEventArgs e)
        {
            if (e.HasInternet)
            {
                try
                {
                    await LoadReleaseNotes(count: 1);
                }
                catch (Exception ex)
                {
                    _eventAggregator.Publish(new NotificationMessage
                    {
                        Message = FirmwareInstallerRes.InitializationFailed + "\r\n" + ex.Message,
                        Severity = Severity.Error,
                        Exception = ex
                    });
                }
            }
            // Runs after the release-note attempt whether connectivity was gained or lost. Invoke
            // marshals the ObservableCollection rebuild to the UI thread and blocks until it
            // finishes. The rebuild reflects only _firmwareManager.FirmwareBundles and creates
            // fresh items, so per-item state such as HasFailure is lost.
            Dispatcher.Invoke(() => { InitAvailableFirmwares(); });
        }
    }
}
