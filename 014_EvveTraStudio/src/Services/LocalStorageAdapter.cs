using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// <see cref="IStorageAdapter"/> on the local disk.
    /// </summary>
    public class LocalStorageAdapter : IStorageAdapter
    {
        public bool FileExists(string path) => File.Exists(path);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        /// <summary>
        /// A folder that does not exist has no sub-folders.
        /// </summary>
        public IEnumerable<string> GetDirectories(string path) => Directory.Exists(path) ? Directory.GetDirectories(path) : Enumerable.Empty<string>();

        /// <summary>
        /// A folder that does not exist has no files.
        /// </summary>
        public IEnumerable<FileInfo> GetFiles(string path) => Directory.Exists(path) ? new DirectoryInfo(path).GetFiles() : Enumerable.Empty<FileInfo>();

        public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public Stream OpenStream(string path)
        {
            CreateFolderOf(path);
            // Creates the file when it is missing. FileShare.ReadWrite lets other handles read and
            // write it at the same time. The caller disposes the stream.
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        public void SaveFile(string path, byte[] data, bool overwrite = true)
        {
            CreateFolderOf(path);
            // With overwrite false, CreateNew throws an IOException if the file already exists.
            using var stream = new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write);
            stream.Write(data, 0, data.Length);
        }

        public void CopyFile(string sourcePath, string targetPath)
        {
            CreateFolderOf(targetPath);
            // An existing target file is overwritten.
            File.Copy(sourcePath, targetPath, true);
        }

        public void DeleteFile(string path)
        {
            // Deleting a missing file or folder is not an error.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        private static void CreateFolderOf(string path)
        {
            // GetFullPath makes a bare file name resolve to the current folder. GetDirectoryName
            // gives null for a root path, which is skipped.
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
    }
}
