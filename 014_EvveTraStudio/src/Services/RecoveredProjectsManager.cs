using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvveTra.Studio.Models;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The auto-saved copies of open projects ("~name.ebp" in the recovered folder of the user
    /// folder). A copy that is still there when the Studio starts was left by a crash and is
    /// offered for recovery.
    /// </summary>
    public class RecoveredProjectsManager
    {
        private const string _prefix = "~";
        private const string _extension = ".ebp";
        private readonly IStorageAdapter _storageAdapter;
        private readonly IStoragePaths _storagePaths;

        public RecoveredProjectsManager(IStorageAdapter storageAdapter, IStoragePaths storagePaths)
        {
            _storageAdapter = storageAdapter;
            _storagePaths = storagePaths;
        }

        private string RecoveredFolderPath => Path.Combine(_storagePaths.UserFolderPath, "recovered");

        public void SaveProjectInTempStorage(string name, byte[] content)
        {
            _storageAdapter.SaveFile(GetPath(name), content, true);
        }

        public void DeleteProjectInTempStorage(string name)
        {
            _storageAdapter.DeleteFile(GetPath(name));
        }

        public IEnumerable<RecoveredProject> GetProjectsInTempStorage()
        {
            return _storageAdapter.GetFiles(RecoveredFolderPath)
                .Where(f => f.Name.StartsWith(_prefix) && f.Extension == _extension)
                .Select(f => new RecoveredProject
                {
                    Name = Path.GetFileNameWithoutExtension(f.Name),
                    LocalPath = f.FullName,
                    LastSavedDateTime = f.LastWriteTime
                })
                .ToList();
        }

        private string GetPath(string name) => Path.Combine(RecoveredFolderPath, _prefix + name + _extension);
    }
}
