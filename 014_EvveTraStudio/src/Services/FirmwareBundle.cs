/*
 * Base class for a versioned firmware package. Its installed copy lives in a folder named after
 * its version, under the user folder and a per-subclass firmware folder. Subclasses supply the
 * install step, the release type and whether the bundle is published. Once the bundle is
 * installed, Load parses its firmware.xml into a cached Firmware, and
 * ValidateFirmwareFileFormatVersion rejects description files newer than the supported format.
 * Static helpers convert between versions, folder names and bundle file names such as
 * switching-firmware-bundle-1.2.3.efp.
 */
using Semver;
using System.IO.Compression;
using System.Xml.Linq;
using EvveTra.Studio.Model;
using EvveTra.Studio.Resources;

namespace EvveTra.Studio.Services
{
    public abstract class FirmwareBundle
    {
        private readonly IStoragePaths _storagePaths;
        private readonly string _firmwareFolderName;
        /// <summary>
        /// Highest firmware.xml format version this code accepts, 1.0.0.
        /// </summary>
        private readonly SemVersion _supportedFirmwareFileFormatVersion = new SemVersion(1);
        public const string BetaReleasePrefix = "beta.";
        public const string RcReleasePrefix = "rc.";
        public abstract ReleaseType ReleaseType { get; }
        public abstract bool Published { get; }

        public const string FirmwareBundleExtensionName = "efp";
        private const string _defaultBundleNameFormat = "switching-firmware-bundle-{0}.efp";
        public const string FirmwareDescriptionFileName = "firmware.xml";

        public abstract Task Install();
        public virtual SemVersion Version { get; }
        public IStorageAdapter StorageAdapter { get; }
        public IZipPackageAdapter ZipPackageAdapter { get; }

        private string _firmwareFolderPath => Path.Combine(_storagePaths.UserFolderPath, _firmwareFolderName);
        /// <summary>
        /// A bundle counts as installed whenever its version folder exists, and the folder's
        /// contents are not checked.
        /// </summary>
        public virtual bool Installed => StorageAdapter.DirectoryExists(LocalInstallPath);
        public virtual Firmware Firmware { get; private set; }
        public virtual string Description => Version.ToString();
        public virtual string LocalInstallPath => Path.Combine(_firmwareFolderPath, LocalFolderName(Version));
        private string _firmwareDescriptionFilePath => Path.Combine(LocalInstallPath, FirmwareDescriptionFileName);

        public FirmwareBundle(SemVersion version, IStorageAdapter storageAdapter, IStoragePaths storagePaths, string firmwareFolderName, IZipPackageAdapter zipPackageAdapter)
        {
            Version = version;
            StorageAdapter = storageAdapter;
            ZipPackageAdapter = zipPackageAdapter;
            _storagePaths = storagePaths;
            _firmwareFolderName = firmwareFolderName;
        }

        public void UnInstall()
        {
            StorageAdapter.DeleteDirectory(LocalInstallPath, true);
        }

        public virtual void Load(bool reload = false)
        {
            // The parsed firmware is cached, and the file is read again only when nothing is
            // loaded yet or a reload is requested.
            if (this.Firmware == null || reload)
            {
                var firmwareDescriptionFilePath = _firmwareDescriptionFilePath;
                var fileContents = StorageAdapter.ReadAllBytes(firmwareDescriptionFilePath);
                using var stream = new MemoryStream(fileContents);
                {
                    XElement firmwareElement = XElement.Load(stream);
                    Firmware firmware = Firmware.FromXml(firmwareElement);
                    // FirmwarePath is set from LocalInstallPath after parsing, so it points at
                    // this bundle's folder.
                    firmware.FirmwarePath = LocalInstallPath;
                    this.Firmware = firmware;
                }
            }
        }

        public void ValidateFirmwareFileFormatVersion()
        {
            var firmwareDescriptionFilePath = _firmwareDescriptionFilePath;
            var fileContents = StorageAdapter.ReadAllBytes(firmwareDescriptionFilePath);
            using var stream = new MemoryStream(fileContents);
            {
                XElement firmwareElement = XElement.Load(stream);
                SemVersion firmwareFileFormatVersion = Firmware.GetFileFormatVersion(firmwareElement);

                // Only a newer format is rejected: with 1.0.0 supported, a file declaring 2.0.0
                // compares below zero and throws, while 1.0.0 or 0.9.0 passes.
                if (_supportedFirmwareFileFormatVersion.CompareSortOrderTo(firmwareFileFormatVersion) < 0)
                {
                    string message = string.Format(FirmwareManagerResources.FirmwareRequiresNewerStudio, _supportedFirmwareFileFormatVersion, Version, firmwareFileFormatVersion);
                    throw new FileFormatException(message);
                }
            }
        }

        public static string LocalFolderName(SemVersion semVersion)
        {
            // Build metadata is dropped and any prerelease is kept, so 2.3.1-beta.4+abc becomes
            // "2.3.1-beta.4" and 2.3.1 becomes "2.3.1".
            var suffixPreRelease = string.IsNullOrWhiteSpace(semVersion.Prerelease) ? "" : "-" + semVersion.Prerelease;
            return $"{semVersion.Major}.{semVersion.Minor}.{semVersion.Patch}{suffixPreRelease}";
        }

        /// <summary>
        /// A name is valid when it ends in .efp and the text from its first digit onward, minus the
        /// extension, parses as a strict semantic version.
        /// </summary>
        public static bool IsValidBundleName(string name)
        {
            if (!name.EndsWith("." + FirmwareBundleExtensionName))
            {
                return false;
            }

            var versionStringFromBundleName = GetSemVersionStringFromBundleName(name);
            if (!SemVersion.TryParse(versionStringFromBundleName, SemVersionStyles.Strict, out _))
            {
                return false;
            }
            return true;
        }

        public static SemVersion GetVersionFromBundleName(string bundleFileName)
        {
            var versionStringFromBundleName = GetSemVersionStringFromBundleName(bundleFileName);
            if (SemVersion.TryParse(versionStringFromBundleName, SemVersionStyles.Strict, out SemVersion result))
            {
                return result;
            }

            // Names without a parsable version map to 0.0.0 instead of throwing.
            return new SemVersion(0);
        }

        /// <summary>
        /// The version's string form includes any prerelease, so 1.2.3-rc.1 gives
        /// switching-firmware-bundle-1.2.3-rc.1.efp, which GetVersionFromBundleName reads back as
        /// the same version.
        /// </summary>
        public static string GetDefaultBundleName(SemVersion version)
        {
            return string.Format(_defaultBundleNameFormat, version);
        }

        private static string GetSemVersionStringFromBundleName(string name)
        {
            const string FileExtension = "." + FirmwareBundleExtensionName;
            // The version is taken to start at the first digit anywhere in the name, and every
            // ".efp" is then removed. For example, "switching-firmware-bundle-1.2.3.efp" gives
            // index 26 and leaves "1.2.3".
            int index = name.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
            if (index < 0)
            {
                // A name with no digit yields an empty string, which fails strict parsing.
                return string.Empty;
            }
            return name[index..].Replace(FileExtension, "");
        }
    }
}
