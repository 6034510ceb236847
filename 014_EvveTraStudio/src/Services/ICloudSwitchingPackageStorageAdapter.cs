using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The cloud folder of the published switching firmware bundles (.efp packages).
    /// </summary>
    public interface ICloudSwitchingPackageStorageAdapter
    {
        Task<IEnumerable<string>> GetFileListAsync();

        Task DownloadToStreamAsync(string fileName, Stream target);

        Task UploadFromFileAsync(string sourceFilePath, string destinationFileName);

        Task CopyFileAsync(string sourceFileName, string destinationFileName);
    }
}
