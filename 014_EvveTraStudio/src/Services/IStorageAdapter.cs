using System.Collections.Generic;
using System.IO;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Files and folders the Studio reads and writes (projects, firmware bundles, lock file).
    /// </summary>
    public interface IStorageAdapter
    {
        bool FileExists(string path);
        bool DirectoryExists(string path);
        IEnumerable<string> GetDirectories(string path);
        IEnumerable<FileInfo> GetFiles(string path);
        byte[] ReadAllBytes(string path);
        /// <summary>
        /// Opens the file for reading and writing, creating it when missing; others may share it.
        /// </summary>
        Stream OpenStream(string path);
        void SaveFile(string path, byte[] data, bool overwrite = true);
        void CopyFile(string sourcePath, string targetPath);
        void DeleteFile(string path);
        void DeleteDirectory(string path, bool recursive);
    }
}
