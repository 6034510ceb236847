/*
 * Keeps the list of firmware bundles found in the local and cloud firmware folders and, when
 * online, in cloud storage, and tracks which one is active. Initialize must run first: it loads
 * the list, installs the newest released bundle if it is missing, then activates the newest
 * installed released bundle. Later installs and uninstalls are reported through FirmwareInstalled
 * and FirmwareUnInstalled. These update the list and the active bundle, raise the matching events
 * and publish notifications through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvveTra.Studio.Contexts;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Resources;
using Semver;

namespace EvveTra.Studio.Services
{
    public class FirmwareManager : IFirmwareManager
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IStorageAdapter _storageAdapter;
        private readonly IZipPackageAdapter _zipPackageAdapter;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IStoragePaths _storagePaths;
        /// <summary>
        /// Filled only by LoadFirmwares and FirmwareInstalled and shrunk only by
        /// FirmwareUnInstalled; exposed read-only as FirmwareBundles.
        /// </summary>
        private readonly IList<FirmwareBundle> _firmwareBundles;
        private readonly IUserContext _userContext;
        private readonly ICloudSwitchingPackageStorageAdapter _cloudStorageAdapter;

        public event Action<FirmwareBundle> OnFirmwareInstalled;
        public event Action<FirmwareBundle> OnFirmwareUnInstalled;
        public event Action<FirmwareBundle> OnActiveFirmwareChanged;

        public IEnumerable<FirmwareBundle> FirmwareBundles => _firmwareBundles;

        public FirmwareBundle ActiveFirmwareBundle { get; private set; }

        private string _localFirmwareStorageFolderPath => Path.Combine(_storagePaths.UserFolderPath, "localfirmwares");

        private string _cloudFirmwareStorageFolderPath => Path.Combine(_storagePaths.UserFolderPath, "cloudfirmwares");

        public FirmwareManager(IEventAggregator eventAggregator,
            IStorageAdapter storageAdapter,
            IStoragePaths storagePaths,
            IUserContext userContext,
            ICloudSwitchingPackageStorageAdapter cloudStorageAdapter,
            IZipPackageAdapter zipPackageAdapter,
            INetworkMonitor networkMonitor)
        {
            _eventAggregator = eventAggregator;
            _storageAdapter = storageAdapter;
            _zipPackageAdapter = zipPackageAdapter;
            _networkMonitor = networkMonitor;
            _storagePaths = storagePaths;
            _userContext = userContext;
            _cloudStorageAdapter = cloudStorageAdapter;
            _firmwareBundles = new List<FirmwareBundle>();
        }

        /// <summary>
        /// The order matters: InstallLatestFirmware reads the Installed flags of the bundles
        /// LoadFirmwares just added, and the final activation runs after it so a bundle it installs
        /// can be chosen.
        /// </summary>
        public async Task Initialize()
        {
            await LoadFirmwares();
            await InstallLatestFirmware();
            ChangeActiveFirmware(GetLatestInstalledFirmware());
        }

        /// <summary>
        /// Loads the bundle before making it active; a null argument is allowed, clears the active
        /// bundle and still raises the event with null.
        /// </summary>
        public void ChangeActiveFirmware(FirmwareBundle firmwareBundle)
        {
            firmwareBundle?.Load(false);

            ActiveFirmwareBundle = firmwareBundle;
            OnActiveFirmwareChanged?.Invoke(firmwareBundle);
        }

        /// <summary>
        /// Adds the bundle if not already listed and raises OnFirmwareInstalled. It then makes the
        /// bundle active, which also raises OnActiveFirmwareChanged, and announces the new active
        /// bundle.
        /// </summary>
        public void FirmwareInstalled(FirmwareBundle firmwareBundle)
        {
            firmwareBundle.Load(false);
            if (!_firmwareBundles.Contains(firmwareBundle))
            {
                _firmwareBundles.Add(firmwareBundle);
            }

            OnFirmwareInstalled?.Invoke(firmwareBundle);
            ChangeActiveFirmware(firmwareBundle);
            _eventAggregator.Publish(new NotificationMessage
            {
                Severity = Severity.Info,
                Message = string.Format(FirmwareManagerResources.ChangedActiveFirmware, ActiveFirmwareBundle.Description)
            });
        }

        public void FirmwareUnInstalled(FirmwareBundle firmwareBundle)
        {
            // If no released bundle is still installed, ActiveFirmwareBundle becomes null and the
            // notice below is skipped.
            if (ActiveFirmwareBundle == firmwareBundle)
            {
                ChangeActiveFirmware(GetLatestInstalledFirmware());
                if (ActiveFirmwareBundle != null)
                {
                    _eventAggregator.Publish(new NotificationMessage
                    {
                        Severity = Severity.Info,
                        Message = string.Format(FirmwareManagerResources.ChangedActiveFirmware, ActiveFirmwareBundle.Description)
                    });
                }
            }

            // Published bundles stay listed after uninstall; only unpublished ones are dropped,
            // such as LocalFirmwareBundle, whose Published is always false.
            if (!firmwareBundle.Published)
            {
                _firmwareBundles.Remove(firmwareBundle);
            }

            OnFirmwareUnInstalled?.Invoke(firmwareBundle);
        }

        /// <summary>
        /// Local bundles come first, followed by the cloud result; the list is appended to, not
        /// replaced.
        /// </summary>
        private async Task LoadFirmwares()
        {
            // GetLocalFirmwares is lazy, so folder names are parsed only when the foreach below
            // enumerates them; a name that is not a version throws there.
            var firmwares = GetLocalFirmwares();
            firmwares = firmwares.Concat(await GetCloudFirmwares());

            foreach (var firmware in firmwares)
            {
                _firmwareBundles.Add(firmware);
            }
        }

        private IEnumerable<FirmwareBundle> GetLocalFirmwares()
        {
            // Each subfolder name is parsed leniently (SemVersionStyles.Any) as the bundle
            // version, and the bundle is built with no source file path.
            return _storageAdapter.GetDirectories(_localFirmwareStorageFolderPath)
                .Select(f => new LocalFirmwareBundle(SemVersion.Parse(new DirectoryInfo(f).Name, SemVersionStyles.Any),
                    _storageAdapter, _storagePaths, null, _zipPackageAdapter));
        }

        /// <summary>
        /// Online, the result is every bundle offered by cloud storage plus the installed cloud
        /// bundles whose version is not offered; offline, it is just the installed ones. For
        /// example, if 2.0.0 and 2.1.0 are offered and 1.9.0 and 2.0.0 are installed, the result is
        /// 2.0.0, 2.1.0 and 1.9.0, and the 2.0.0 entry is the offered one.
        /// </summary>
        private async Task<IList<FirmwareBundle>> GetCloudFirmwares()
        {
            var cloudFirmwares = new List<FirmwareBundle>();
            // The installed set is read once inside the try; it stays empty if reading it fails.
            IList<FirmwareBundle> installedCloudFirmwares = new List<FirmwareBundle>();

            try
            {
                installedCloudFirmwares = GetInstalledCloudFirmwares().ToList();
                if (_networkMonitor.HasInternet)
                {
                    var availableCloudFirmwares = await GetFirmwareBundlesFromCloud();
                    cloudFirmwares.AddRange(availableCloudFirmwares);
                    cloudFirmwares.AddRange(installedCloudFirmwares.Where(afw =>
                        !availableCloudFirmwares.Any(ifw => ifw.Version == afw.Version)));
                }
                else
                {
                    cloudFirmwares.AddRange(installedCloudFirmwares);
                }
            }
            catch (Exception ex)
            {
                // Clear drops any bundles already added before the failure, so the result falls
                // back to exactly the installed set, or to an empty list if it could not be read.
                cloudFirmwares.Clear();
                cloudFirmwares.AddRange(installedCloudFirmwares);
                _eventAggregator.Publish(new NotificationMessage
                {
                    Severity = Severity.Error,
                    Exception = ex,
                    Message = FirmwareManagerResources.FailedToLoadFromServer + ".\r\n " + ex.Message
                });
            }

            return cloudFirmwares;
        }

        private IEnumerable<FirmwareBundle> GetInstalledCloudFirmwares()
        {
            // Unlike local folders, installed cloud folder names must be strict semantic versions;
            // a parse failure surfaces inside the try block of GetCloudFirmwares.
            return _storageAdapter.GetDirectories(_cloudFirmwareStorageFolderPath)
                .Select(f => new CloudFirmwareBundle(SemVersion.Parse(new DirectoryInfo(f).Name, SemVersionStyles.Strict),
                    _storageAdapter, _storagePaths, null, _cloudStorageAdapter, _zipPackageAdapter));
        }

        private async Task<List<FirmwareBundle>> GetFirmwareBundlesFromCloud()
        {
            var firmwareBundles = new List<FirmwareBundle>();
            // Null when there is no principal, so the == true test below treats that case as not
            // in the support role.
            var isSupportRoleUser = _userContext.Principal?.IsInRole((string)Application.Current.Resources["SupportRoleName"]);

            var bundleNames = await _cloudStorageAdapter.GetFileListAsync();
            foreach (var bundleName in bundleNames)
            {
                if (!FirmwareBundle.IsValidBundleName(bundleName))
                {
                    continue;
                }

                var version = FirmwareBundle.GetVersionFromBundleName(bundleName);
                // Prerelease bundles are offered only to support-role users; released ones are
                // offered to everyone.
                if (string.IsNullOrEmpty(version.Prerelease) || isSupportRoleUser == true)
                {
                    firmwareBundles.Add(new CloudFirmwareBundle(version, _storageAdapter, _storagePaths, bundleName,
                        _cloudStorageAdapter, _zipPackageAdapter));
                }
            }

            return firmwareBundles;
        }

        /// <summary>
        /// hasInstalledFirmwares is taken before installing, so FirmwareUpgradedMessage is sent
        /// only when some bundle was already installed. Sorting uses SemVer precedence. For
        /// example, with 1.2.0 installed and 1.3.0-beta.1 and 1.3.0 not installed, 1.3.0 is the
        /// first non-prerelease, so it gets installed and the upgrade message is sent.
        /// </summary>
        private async Task InstallLatestFirmware()
        {
            var hasInstalledFirmwares = _firmwareBundles.Any(f => f.Installed);
            var latestReleasedFirmware = _firmwareBundles
                .OrderByDescending(fw => fw.Version, SemVersion.SortOrderComparer)
                .FirstOrDefault(f => string.IsNullOrWhiteSpace(f.Version.Prerelease));

            if (latestReleasedFirmware != null && !latestReleasedFirmware.Installed)
            {
                await latestReleasedFirmware.Install();
                if (hasInstalledFirmwares)
                {
                    _eventAggregator.Publish(new FirmwareUpgradedMessage { FirmwareBundle = latestReleasedFirmware });
                }

                _eventAggregator.Publish(new NotificationMessage
                {
                    Severity = Severity.Info,
                    Message = string.Format(FirmwareManagerResources.FirmwareInstalled, latestReleasedFirmware.Description)
                });
            }
        }

        /// <summary>
        /// Picks the highest installed version by SemVer precedence, skipping prereleases unless
        /// includePrereleases is true, and returns null when nothing matches.
        /// </summary>
        private FirmwareBundle GetLatestInstalledFirmware(bool includePrereleases = false)
        {
            return _firmwareBundles
                .OrderByDescending(fw => fw.Version, SemVersion.SortOrderComparer)
                .FirstOrDefault(f => f.Installed && (string.IsNullOrWhiteSpace(f.Version.Prerelease) || includePrereleases));
        }
    }
}
