using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using EvveTra.Studio.Business.Queries;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// <see cref="IZipPackageAdapter"/> with System.IO.Packaging: a firmware bundle is a package
    /// whose parts are firmwares/x.y.z/&lt;file&gt;, as FirmwarePackageQuery reads it, each part
    /// with the content type that FileContentTypeQuery gives its file.
    /// </summary>
    public class ZipPackageAdapter : IZipPackageAdapter
    {
        public void CreatePackage(string sourceFolder, string targetFile, string basePathInPackage)
        {
            // The package may be the first file of its folder (the temporary bundle folder).
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetFile)));
            using var package = Package.Open(targetFile, FileMode.Create);
            foreach (var file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                var entryName = Path.Combine(basePathInPackage ?? "", Path.GetRelativePath(sourceFolder, file)).Replace('\\', '/');
                var contentType = new QueryExecutor().ExecuteQuery(new FileContentTypeQuery { FilePath = file });
                var part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(entryName, UriKind.Relative)), contentType, CompressionOption.Normal);
                using var source = File.OpenRead(file);
                using var target = part.GetStream();
                source.CopyTo(target);
            }
        }

        /// <summary>
        /// The files land directly in the target folder: the base path that CreatePackage put them
        /// under (e.g. firmwares/1.0.3 in a firmware bundle) is the folder all parts share, and
        /// it is dropped.
        /// </summary>
        public void ExtractPackage(Stream package, string targetFolder, bool overwrite)
        {
            using var opened = Package.Open(package, FileMode.Open, FileAccess.Read);
            var parts = opened.GetParts().Select(p => (Part: p, Name: Uri.UnescapeDataString(p.Uri.OriginalString.TrimStart('/')))).ToList();
            var basePath = parts.Select(p => p.Name[..(p.Name.LastIndexOf('/') + 1)])
                .DefaultIfEmpty("")
                .Aggregate(CommonFolder);
            foreach (var (part, name) in parts)
            {
                var path = Path.Combine(targetFolder, name[basePath.Length..]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using var source = part.GetStream(FileMode.Open, FileAccess.Read);
                using var target = new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write);
                source.CopyTo(target);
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
