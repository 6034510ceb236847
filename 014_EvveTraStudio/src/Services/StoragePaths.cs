using System;
using System.IO;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The user's local application data folder and the system temporary folder, each with an
    /// EvveTraStudio sub-folder.
    /// </summary>
    public class StoragePaths : IStoragePaths
    {
        private const string _folderName = "EvveTraStudio";

        public string UserFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _folderName);

        public string TemporaryFolderPath => Path.Combine(Path.GetTempPath(), _folderName);
    }
}
