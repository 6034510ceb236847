using System.IO;
using System.IO.Compression;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// <see cref="IZipPackageAdapter"/> with System.IO.Compression.
    /// </summary>
    public class ZipPackageAdapter : IZipPackageAdapter
    {
        public void CreatePackage(string sourceFolder, string targetFile, string basePathInPackage)
        {
            using var archive = ZipFile.Open(targetFile, ZipArchiveMode.Create);
            foreach (var file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                var entryName = Path.Combine(basePathInPackage ?? "", Path.GetRelativePath(sourceFolder, file)).Replace('\\', '/');
                archive.CreateEntryFromFile(file, entryName);
            }
        }

        public void ExtractPackage(Stream package, string targetFolder, bool overwrite)
        {
            using var archive = new ZipArchive(package, ZipArchiveMode.Read, true);
            archive.ExtractToDirectory(targetFolder, overwrite);
        }
    }
}
