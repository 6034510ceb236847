using System.IO;
using System.Threading.Tasks;
using Semver;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// A firmware bundle published in the cloud. Installing it downloads its package into the
    /// cloud firmware folder; being published, it stays listed after an uninstall.
    /// </summary>
    public class CloudFirmwareBundle : FirmwareBundle
    {
        public const string FirmwareFolderName = "cloudfirmwares";
        private readonly ICloudSwitchingPackageStorageAdapter _cloudStorageAdapter;

        public CloudFirmwareBundle(SemVersion version, IStorageAdapter storageAdapter, IStoragePaths storagePaths, string sourceFileName,
            ICloudSwitchingPackageStorageAdapter cloudStorageAdapter, IZipPackageAdapter zipPackageAdapter)
            : base(version, storageAdapter, storagePaths, FirmwareFolderName, zipPackageAdapter)
        {
            SourceFileName = sourceFileName;
            _cloudStorageAdapter = cloudStorageAdapter;
        }

        /// <summary>
        /// The package's name in the cloud. Bundles found only as installed folders have none and
        /// are fetched under the default bundle name of their version.
        /// </summary>
        public string SourceFileName { get; }

        public override bool Published => true;

        /// <summary>
        /// A pre-release tag starting with BetaReleasePrefix means Beta, any other tag Rc, and no
        /// tag a final release.
        /// </summary>
        public override ReleaseType ReleaseType =>
            !string.IsNullOrWhiteSpace(Version.Prerelease)
                ? Version.Prerelease.StartsWith(BetaReleasePrefix) ? ReleaseType.Beta : ReleaseType.Rc
                : ReleaseType.Final;

        public override async Task Install()
        {
            using (var memoryStream = new MemoryStream())
            {
                await _cloudStorageAdapter.DownloadToStreamAsync(SourceFileName ?? GetDefaultBundleName(Version), memoryStream);
                ZipPackageAdapter.ExtractPackage(memoryStream, LocalInstallPath, true);
            }

            ValidateFirmwareFileFormatVersion();
        }
    }
}
