/*
 * Represents a firmware bundle installed from a package file on disk; it is never published and
 * installs synchronously by extracting the package into its install path.
 */
using System.IO;
using System.Threading.Tasks;
using Semver;

namespace EvveTra.Studio.Services
{
    public class LocalFirmwareBundle : FirmwareBundle
    {
        public const string FirmwareFolderName = "localfirmwares";
        private readonly string _sourceFilePath;

        public LocalFirmwareBundle(SemVersion version, IStorageAdapter storageAdapter, IStoragePaths storagePaths, string sourceFilePath, IZipPackageAdapter zipPackageAdapter) : base(version,
            storageAdapter, storagePaths, FirmwareFolderName, zipPackageAdapter)
        {
            _sourceFilePath = sourceFilePath;
        }

        public override bool Published => false;

        /// <summary>
        /// A prerelease tag starting with BetaReleasePrefix gives Beta, any other prerelease tag
        /// gives Rc, and no tag gives Local.
        /// </summary>
        public override ReleaseType ReleaseType =>
            !string.IsNullOrWhiteSpace(Version.Prerelease)
                ? Version.Prerelease.StartsWith(BetaReleasePrefix) ? ReleaseType.Beta : ReleaseType.Rc
                : ReleaseType.Local;

        /// <summary>
        /// The whole file is copied into memory before extraction, and the format version is
        /// checked only after extraction.
        /// </summary>
        public override Task Install()
        {
            var sourceBytes = StorageAdapter.ReadAllBytes(_sourceFilePath);
            using (var memoryStream = new MemoryStream())
            {
                memoryStream.Write(sourceBytes, 0, sourceBytes.Length);
                ZipPackageAdapter.ExtractPackage(memoryStream, LocalInstallPath, true);
            }

            ValidateFirmwareFileFormatVersion();

            return Task.CompletedTask;
        }
    }
}
