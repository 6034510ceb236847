/*
 * Represents one firmware bundle in the installer list. The static factory derives the
 * installation status and the read-only reason from the bundle. IsInstalled, IsEditable and
 * HasFailure are all computed from that status, so they change whenever the status does.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Resources;
using EvveTra.Studio.Services;

namespace EvveTra.Studio.ViewModels
{
    public class InstalledFirmwareViewModel : InfrastructureViewModel
    {
        private InstallFirmwareStatus _installationStatus;
        private bool _hasFailure;

        /// <summary>
        /// The reason text, which names the bundle's description, is filled in only for the latest
        /// official firmware; otherwise it is an empty string.
        /// </summary>
        public static InstalledFirmwareViewModel FromFirmwareBundle(FirmwareBundle bundle, bool isLatestOfficialFirmware)
        {
            // Unpublished bundles are OnlyLocal whatever their Installed flag; published ones are
            // Installed or UnInstalled.
            var installedFirmware = new InstalledFirmwareViewModel
            {
                FirmwareBundle = bundle,
                InstallationStatus = bundle.Published
                    ? bundle.Installed
                        ? InstallFirmwareStatus.Installed
                        : InstallFirmwareStatus.UnInstalled
                    : InstallFirmwareStatus.OnlyLocal,
                IsLatestOfficialFirmware = isLatestOfficialFirmware,
                IsReadOnlyReason = isLatestOfficialFirmware
                    ? string.Format(FirmwareInstallerRes.CannotRemoveLastOfficialRelease, bundle.Description)
                    : ""
            };
            return installedFirmware;
        }

        public InstallFirmwareStatus InstallationStatus
        {
            get { return _installationStatus; }
            set
            {
                if (value == _installationStatus)
                    return;

                _installationStatus = value;
                RaisePropertyChanged("InstallationStatus");
                // IsInstalled is derived from the status, so its change is raised here as well.
                RaisePropertyChanged("IsInstalled");
            }
        }

        public string Description
        {
            get { return this.FirmwareBundle.Description; }
        }

        public FirmwareBundle FirmwareBundle { get; set; }

        public bool IsInstalled
        {
            // A local-only bundle also counts as installed.
            get { return this.InstallationStatus == InstallFirmwareStatus.Installed || this.InstallationStatus == InstallFirmwareStatus.OnlyLocal; }
        }

        public bool IsLatestOfficialFirmware { get; set; }
        /// <summary>
        /// Only the latest official release while Installed is locked. For example, latest official
        /// plus OnlyLocal gives true, and latest official plus Installed gives false.
        /// </summary>
        public bool IsEditable => !(this.IsLatestOfficialFirmware && this.InstallationStatus == InstallFirmwareStatus.Installed);
        public string IsReadOnlyReason { get; set; }

        public bool HasFailure
        {
            // OnlyLocal always reports a failure, whatever _hasFailure holds, so setting this to
            // false does not clear it for local-only bundles.
            get { return _hasFailure || _installationStatus == InstallFirmwareStatus.OnlyLocal; }
            set 
            {
                if (_hasFailure == value)
                    return;

                _hasFailure = value;
                RaisePropertyChanged("HasFailure");
            }
        }

        /// <summary>
        /// The factory's object initializer relies on this parameterless constructor.
        /// </summary>
        public InstalledFirmwareViewModel()
        {
        }
    }
}
