using System.IO;
using System.IO.Compression;
using System.Linq;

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

        /// <summary>
        /// The files land directly in the target folder: the base path that CreatePackage put them
        /// under (e.g. firmwares/1.0.3 in a firmware bundle) is the folder all entries share, and
        /// it is dropped.
        /// </summary>
        public void ExtractPackage(Stream package, string targetFolder, bool overwrite)
        {
            using var archive = new ZipArchive(package, ZipArchiveMode.Read, true);
            var files = archive.Entries.Where(e => e.Name != "").ToList();
            var basePath = files.Select(e => e.FullName[..^e.Name.Length])
                .DefaultIfEmpty("")
                .Aggregate(CommonFolder);
            foreach (var entry in files)
            {
                var path = Path.Combine(targetFolder, entry.FullName[basePath.Length..]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, overwrite);
            }
        }

        private static string CommonFolder(string a, string b)
        {
            var length = 0;
            for (var i = 0; i < a.Length && i < b.Length && a[i] == b[i]; i++)
                if (a[i] == '/') length = i + 1;
            return a[..length];
        }
    }
}
