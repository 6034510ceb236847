using System.IO;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Zip packages (firmware bundles, .efp).
    /// </summary>
    public interface IZipPackageAdapter
    {
        /// <summary>
        /// Packs the files under sourceFolder into targetFile, each under basePathInPackage.
        /// </summary>
        void CreatePackage(string sourceFolder, string targetFile, string basePathInPackage);

        void ExtractPackage(Stream package, string targetFolder, bool overwrite);
    }
}
