/*
 * Builds firmware bundle packages (.efp zips), saves edited firmware folders to disk and publishes
 * bundles as Local, Beta, Rc or Final releases. Publish first asks GetNextBundleVersion for a
 * version, which reads the cloud file list for duplicate checks and for pre-release numbering
 * through GetNextPreReleaseNumber. New local and beta bundles come from CreateLocalBundle. It
 * copies the source files into a per-version folder under the temp "firmwarebundles" folder,
 * rewrites firmware.xml from a clone and zips that folder. SaveFirmware writes the XML, then the
 * changed binaries, then deletes stale .bin files.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.Resources;
using Semver;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace EvveTra.Studio.Services
{
  public class FirmwareExportService
  {
    #region Private Fields
    private readonly IStorageAdapter _storageAdapter;
    private readonly IZipPackageAdapter _zipPackageAdapter;
    private readonly ICloudSwitchingPackageStorageAdapter _cloudStorageAdapter;
    private readonly IStoragePaths _storagePaths;
    /// <summary>
    /// Recomputed on each access, so it follows the current TemporaryFolderPath; all temporary
    /// packages and per-version build folders live under it.
    /// </summary>
    private string _bundleTempFolderPath => Path.Combine(_storagePaths.TemporaryFolderPath, "firmwarebundles");


    #endregion

    #region Public Constructors
    public FirmwareExportService(IStorageAdapter storageAdapter, IStoragePaths storagePaths, ICloudSwitchingPackageStorageAdapter cloudStorageAdapter, IZipPackageAdapter zipPackageAdapter)
    {
      _storageAdapter = storageAdapter;
      _zipPackageAdapter = zipPackageAdapter;
      _cloudStorageAdapter = cloudStorageAdapter;
      _storagePaths = storagePaths;
    }
    #endregion

    #region Public Methods
    public void Export(FirmwareBundle bundle, string toFilePath)
    {
      var toFileName = Path.GetFileName(toFilePath);
      // Only the file name part is checked; the localized message names "efp" as the expected
      // extension.
      if (!FirmwareBundle.IsValidBundleName(toFileName))
      {
        var message = string.Format(FirmwareInstallerRes.InvalidBundleFileName, toFileName, "efp");
        throw new IOException(message);
      }

      // Entries are placed under firmwares/Major.Minor.Patch of the bundle's own version inside
      // the package.
      _zipPackageAdapter.CreatePackage(bundle.LocalInstallPath, toFilePath, GetBundleBasePath(bundle.Version));
    }

    public async Task<FirmwareBundle> CreateNewBundle(FirmwareBundle sourceBundle, SemVersion newVersion)
    {
      // Always create a pre-release for a new firmware version
      const string preReleasePrefix = "beta.";
      var preReleaseNumber = await GetNextPreReleaseNumber(newVersion, preReleasePrefix);

      // For example, 2.1.0 with cloud entries up to 2.1.0-beta.3 becomes 2.1.0-beta.4.
      newVersion = SemVersion.Parse($"{newVersion}-{preReleasePrefix}{preReleaseNumber}", SemVersionStyles.Strict);
      return CreateLocalBundle(sourceBundle, newVersion, ReleaseType.Beta);
    }

    public void SaveFirmware(Firmware firmware)
    {
      SaveFirmwareFile(firmware);
      SaveBinaryFiles(firmware);
      // Order matters: renamed binaries are loaded from their old names before unused .bin files
      // are deleted.
      RemoveBinaryFiles(firmware);
    }

    public async Task<FirmwareBundle> Publish(FirmwareBundle oldBundle, ReleaseType releaseTargetType)
    {
      var newVersion = await GetNextBundleVersion(oldBundle, releaseTargetType);
      var newBundleFileName = FirmwareBundle.GetDefaultBundleName(newVersion);

      // Local never reads cloud storage; the version has its pre-release stripped, so 2.1.0-rc.2
      // becomes 2.1.0.
      if (releaseTargetType == ReleaseType.Local)
        return CreateLocalBundle(oldBundle, newVersion, ReleaseType.Local);

      if (releaseTargetType == ReleaseType.Beta)
      {
        // Beta packages the old bundle's installed files unchanged. The version keeps its
        // pre-release, so the upload name matches the old bundle's version.
        var toFilePath = Path.Combine(_bundleTempFolderPath, $"{newVersion}.efp");

      _zipPackageAdapter.CreatePackage(oldBundle.LocalInstallPath, toFilePath, GetBundleBasePath(oldBundle.Version));

        await _cloudStorageAdapter.UploadFromFileAsync(toFilePath, newBundleFileName);
        return new CloudFirmwareBundle(newVersion, _storageAdapter, _storagePaths, newBundleFileName, _cloudStorageAdapter, _zipPackageAdapter);
      }

      var cloudOldBundle = oldBundle as CloudFirmwareBundle;
      if (cloudOldBundle != null)
      {
        // The stored cloud package is copied under the new name, so no local zip is built for Rc
        // or Final.
        await _cloudStorageAdapter.CopyFileAsync(cloudOldBundle.SourceFileName, newBundleFileName);
        return new CloudFirmwareBundle(newVersion, _storageAdapter, _storagePaths, newBundleFileName, _cloudStorageAdapter, _zipPackageAdapter);
      }
      return new CloudFirmwareBundle(newVersion, _storageAdapter, _storagePaths, newBundleFileName, _cloudStorageAdapter, _zipPackageAdapter);
    }

    private void SaveFirmwareFile(Firmware firmware)
    {
      firmware.LastUpdated = DateTime.Now;
      // Every saved firmware.xml is stamped with the save time and the entry assembly's version.
      firmware.StudioVersion = Assembly.GetEntryAssembly().GetName().Version;

      var firmwareXml = GetFirmwareContent(firmware);
      byte[] firmwareData = Encoding.UTF8.GetBytes(firmwareXml);
      _storageAdapter.SaveFile(Path.Combine(firmware.FirmwarePath, "firmware.xml"), firmwareData, true);
    }

    private static string GetFirmwareContent(Firmware newFirmware)
    {
      string firmwareXml;
      // The thread culture is captured and restored in finally, so any culture change made while
      // serializing does not outlive this call; exceptions are rethrown unchanged.
      var cultureBefore = System.Threading.Thread.CurrentThread.CurrentCulture;
      try
      {
        firmwareXml = newFirmware.ToXml().ToString();
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = cultureBefore;
      }

      return firmwareXml;
    }

    private static string GetBundleBasePath(SemVersion forVersion)
    {
      // Pre-release and metadata are dropped, so 2.1.0-beta.4 and 2.1.0 both map to
      // firmwares/2.1.0.
      return Path.Combine("firmwares", $"{forVersion.Major}.{forVersion.Minor}.{forVersion.Patch}");
    }

    private FirmwareBundle CreateLocalBundle(FirmwareBundle sourceBundle, SemVersion newVersion, ReleaseType releaseType)
    {
      // Each full version gets its own folder, e.g. firmwarebundles/2.1.0-beta.4.
      var tmpFolder = Path.Combine(_bundleTempFolderPath, newVersion.ToString());
      // Cleared first so leftovers from an earlier attempt at the same version are not packaged.
      _storageAdapter.DeleteDirectory(tmpFolder, true);
      var localInstallPath = sourceBundle.LocalInstallPath;
      foreach (var fileInfo in _storageAdapter.GetFiles(localInstallPath))
      {
        _storageAdapter.CopyFile(fileInfo.FullName, Path.Combine(tmpFolder, fileInfo.Name));
      }

      // Always Clone to make new copy of original objects
      var firmwareNoBinaries = (Firmware)sourceBundle.Firmware.Clone();
      // The stored version keeps only Major.Minor.Patch; the pre-release lives in the bundle
      // version and file name.
      firmwareNoBinaries.Version = $"{newVersion.Major}.{newVersion.Minor}.{newVersion.Patch}";
      firmwareNoBinaries.OriginatesFromVersion = sourceBundle.Version;
      firmwareNoBinaries.Created = DateTime.Now;
      // Only Local releases are marked as published.
      firmwareNoBinaries.Published = releaseType == ReleaseType.Local;
      // Pointing FirmwarePath at the build folder makes SaveFirmwareFile overwrite the copied
      // firmware.xml there.
      firmwareNoBinaries.FirmwarePath = tmpFolder;
      SaveFirmwareFile(firmwareNoBinaries);

      var toFilePath = Path.Combine(_bundleTempFolderPath, $"{newVersion}.efp");
      // Any previous package for this version is removed before the zip is created.
      _storageAdapter.DeleteFile(toFilePath);

      _zipPackageAdapter.CreatePackage(tmpFolder, toFilePath, GetBundleBasePath(newVersion));
      // The returned bundle refers to the temporary .efp, not to the build folder.
      return new LocalFirmwareBundle(newVersion, _storageAdapter, _storagePaths, toFilePath, _zipPackageAdapter);
    }

    private void RemoveBinaryFiles(Firmware firmware)
    {
      var firmwarePath = firmware.FirmwarePath;
      // Deletes the binaries explicitly flagged for removal, by their current names.
      var redundantFiles = firmware.UnitTypes.Select(ut => ut.BinaryFileInfo).Where(bfi => bfi.IsMarkedForDeletion);
      foreach (var redundantFile in redundantFiles)
      {
        var filePath = Path.Combine(firmwarePath, redundantFile.Name);
        _storageAdapter.DeleteFile(filePath);
      }

      // Then any .bin in the folder whose name no unit type uses is deleted; the name match is
      // exact and case-sensitive.
      var inUseFiles = firmware.UnitTypes.Select(ut => ut.BinaryFileInfo.Name);
      var firmwareFiles = System.IO.Directory.GetFiles(firmwarePath, "*.bin");
      foreach (var firmwareFile in firmwareFiles)
      {
        var fileName = Path.GetFileName(firmwareFile);
        if (inUseFiles.Contains(fileName))
          continue;

        _storageAdapter.DeleteFile(firmwareFile);
      }
    }

    private void SaveBinaryFiles(Firmware firmware)
    {
      var firmwarePath = firmware.FirmwarePath;
      // Only binaries that were renamed or given new content are written.
      var changedBinaryFiles = firmware.UnitTypes.Select(ut => ut.BinaryFileInfo).Where(bfi => bfi.HasNewContent || bfi.HasNewName);
      foreach (var changedBinaryFile in changedBinaryFiles)
      {
        if (changedBinaryFile.HasNewName)
        {
          // A rename without data in memory reads the bytes from the old file so they can be
          // written under the new name, then deletes the old file.
          if (changedBinaryFile.Data == null)
          {
            var sourceFilePath = Path.Combine(firmwarePath, changedBinaryFile.OldName);
            changedBinaryFile.LoadFile(sourceFilePath);
            _storageAdapter.DeleteFile(sourceFilePath);
          }

          changedBinaryFile.OldName = string.Empty;
        }

        if (changedBinaryFile.HasNewContent)
        {
          var filePath = Path.Combine(firmwarePath, changedBinaryFile.Name);
          _storageAdapter.SaveFile(filePath, changedBinaryFile.Data, false);
          // Clearing data and flags after writing keeps a later save from rewriting the same file.
          changedBinaryFile.Data = null;
          changedBinaryFile.HasNewContent = false;
          changedBinaryFile.OldName = string.Empty;
        }
      }
    }

    private async Task<SemVersion> GetNextBundleVersion(FirmwareBundle oldBundle, ReleaseType releaseTargetType)
    {
      var newVersion = oldBundle.Version;
      if (releaseTargetType == ReleaseType.Local ||
          releaseTargetType == ReleaseType.Final)
      {
        // Strip pre-release and metadata
        newVersion = new SemVersion(newVersion.Major, newVersion.Minor, newVersion.Patch);
      }

      if (releaseTargetType == ReleaseType.Beta ||
          releaseTargetType == ReleaseType.Final)
      {
        // Beta and Final need a non-empty cloud list, and no entry may parse to the exact target
        // version, pre-release included.
        var versions = await _cloudStorageAdapter.GetFileListAsync();
        if (versions == null || !versions.Any())
          throw new Exception("Publish failed as no versions could be located in cloud storage");

        var sameVersionEntries = versions.Any(v => FirmwareBundle.GetVersionFromBundleName(v) == newVersion);
        if (sameVersionEntries)
          throw new Exception($"Publish failed as version {newVersion} already exist in storage, manually rename folder and/or version and restart studio.");
      }
      else if (releaseTargetType == ReleaseType.Rc)
      {
        const string preReleasePrefix = "rc.";
        var preReleaseNumber = await GetNextPreReleaseNumber(newVersion, preReleasePrefix);
        // For example, with 2.1.0-rc.1 already in the cloud, a bundle at 2.1.0-beta.4 becomes
        // 2.1.0-rc.2 with empty metadata.
        newVersion = SemVersion.ParsedFrom(newVersion.Major, newVersion.Minor, newVersion.Patch, $"{preReleasePrefix}{preReleaseNumber}", "");
      }

      return newVersion;
    }

    private async Task<int> GetNextPreReleaseNumber(SemVersion version, string preReleaseName)
    {
      var cloudFileInfos = await _cloudStorageAdapter.GetFileListAsync();
      var versions = cloudFileInfos;
      // 0.0.0 is a sentinel meaning no matching pre-release has been found yet.
      var maxPreReleaseVersion = new SemVersion(0);
      foreach (var entry in versions)
      {
        if (!FirmwareBundle.IsValidBundleName(entry))
          continue;

        var entryVersion = FirmwareBundle.GetVersionFromBundleName(entry);
        // Keeps the highest sort-order entry with the same Major.Minor.Patch whose pre-release
        // starts with the prefix. Numeric identifiers compare as numbers, so beta.10 outranks
        // beta.9.
        if (new SemVersion(entryVersion.Major, entryVersion.Minor, entryVersion.Patch) == new SemVersion(version.Major, version.Minor, version.Patch) &&
            entryVersion.Prerelease.StartsWith(preReleaseName) &&
            entryVersion.CompareSortOrderTo(maxPreReleaseVersion) > 0)
        {
          maxPreReleaseVersion = entryVersion;
        }
      }

      var preReleaseNumber = 1;
      // With no match, numbering starts at 1.
      if (maxPreReleaseVersion.CompareSortOrderTo(new SemVersion(0)) > 0)
      {
        var numberPosition = maxPreReleaseVersion.Prerelease.LastIndexOf(".");
        if (numberPosition > -1)
        {
          numberPosition++;
          // The text after the last dot is parsed: "beta.3" gives 3, so 4 is returned; a
          // non-numeric tail falls back to 1.
          if (int.TryParse(maxPreReleaseVersion.Prerelease[numberPosition..], out int cloudPreReleaseNumber))
            preReleaseNumber = cloudPreReleaseNumber + 1;
        }

      }
      return preReleaseNumber;
    }
    #endregion
  }
}
