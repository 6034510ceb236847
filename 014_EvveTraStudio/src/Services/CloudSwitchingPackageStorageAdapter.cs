/*
 * Stores firmware package files as blobs in one Azure container, all under a single switching
 * folder prefix taken from settings. Each operation builds the blob path as folder + "/" + file
 * name, so callers pass bare file names, and listing strips the folder back off. The blob service
 * client is created once from the configured connection string. Local files for upload are read
 * through the injected storage adapter.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Resources;

namespace EvveTra.Studio.Services;

public class CloudSwitchingPackageStorageAdapter : ICloudSwitchingPackageStorageAdapter
{
    private readonly CustomSettings _settings;
    private readonly IStorageAdapter _storageAdapter;
    private readonly BlobServiceClient _blobClient;

    public CloudSwitchingPackageStorageAdapter(CustomSettings settings, IStorageAdapter storageAdapter)
    {
        _settings = settings;
        _storageAdapter = storageAdapter;
        _blobClient = new(_settings.PackageStorageConnectionString);
    }

    public Task CopyFileAsync(string sourceFileName, string destinationFileName)
    {
        BlobContainerClient container = _blobClient.GetBlobContainerClient(_settings.PackageStorageContainerName);
        BlobClient destinationBlobClient = container.GetBlobClient(_settings.PackageStorageSwitchingFolder + "/" + destinationFileName);
        BlobClient sourceBlobClient = container.GetBlobClient(_settings.PackageStorageSwitchingFolder + "/" + sourceFileName);

        // StartCopyFromUriAsync only starts a server-side copy, so the returned task can complete
        // while the destination blob is still being written.
        return destinationBlobClient.StartCopyFromUriAsync(sourceBlobClient.Uri);
    }

    public async Task DownloadToStreamAsync(string fileName, Stream target)
    {
        BlobContainerClient container = _blobClient.GetBlobContainerClient(_settings.PackageStorageContainerName);

        var blobItem = container.GetBlobClient(_settings.PackageStorageSwitchingFolder + "/" + fileName);
        // Checking existence first turns a missing blob into a FileNotFoundException that carries
        // the file name, instead of a storage request failure.
        if (!await blobItem.ExistsAsync())
        {
            throw new FileNotFoundException(FirmwareInstallerRes.FileNotFoundInBlob, fileName);
        }

        await blobItem.DownloadToAsync(target);
    }
    public async Task<IEnumerable<string>> GetFileListAsync()
    {
        BlobContainerClient container = _blobClient.GetBlobContainerClient(_settings.PackageStorageContainerName);
        // The trailing slash limits the listing to blobs inside the switching folder, not blobs
        // whose names merely begin with the folder name.
        var blobs = container.GetBlobsAsync(BlobTraits.None, BlobStates.None, $"{_settings.PackageStorageSwitchingFolder}/", default);

        var files = new List<string>();
        await foreach (var blob in blobs)
        {
            // Only the last path segment is kept, so a blob named folder/pkg-1.2.3.efp is listed
            // as pkg-1.2.3.efp.
            files.Add(blob.Name.Split('/').Last());
        }

        return files;
    }

    public async Task UploadFromFileAsync(string sourceFilePath, string destinationFileName)
    {
        BlobContainerClient container = _blobClient.GetBlobContainerClient(_settings.PackageStorageContainerName);

        byte[] sourceFileBytes = _storageAdapter.ReadAllBytes(sourceFilePath);
        BinaryData data = new(sourceFileBytes);

        await container.UploadBlobAsync(
            $"{_settings.PackageStorageSwitchingFolder}/{destinationFileName}",
            data);
    }
}
