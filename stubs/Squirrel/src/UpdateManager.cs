// Stand-in for Squirrel's UpdateManager (the Squirrel updater library is not served by the package
// feed). An installed app lives in Squirrel's layout: <root>/Update.exe beside the version folders
// <root>/app-<version>/, the running one holding the program (AppContext.BaseDirectory). The
// package address (a folder, a file: URI or an http(s) URL) holds the release list RELEASES and
// the full packages it names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;

        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        public bool IsInstalledApp => InstalledVersion(out _) != null;

        /// <summary>
        /// Reads the release list and compares it with the installed version.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(UpdaterIntention intention = UpdaterIntention.Update)
        {
            var current = InstalledVersion(out _);
            var fullReleases = ReleaseEntry.ParseReleaseFile(await ReadText("RELEASES"))
                .Where(r => !r.IsDelta)
                .OrderBy(r => r.Version)
                .ToList();

            return new UpdateInfo
            {
                FutureReleaseEntry = fullReleases.LastOrDefault(),
                ReleasesToApply = fullReleases.Where(r => current == null || r.Version.CompareTo(current) > 0).ToList()
            };
        }

        /// <summary>
        /// Downloads the newest full package, checks its SHA1 against the release list and unpacks
        /// its lib folder into a new app-&lt;version&gt; folder. Returns null when nothing is newer.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            InstalledVersion(out var root);
            if (root == null)
                throw new InvalidOperationException("The app is not installed by Squirrel, so it cannot be updated.");

            var updateInfo = await CheckForUpdate();
            if (!updateInfo.ReleasesToApply.Any())
                return null;

            var release = updateInfo.FutureReleaseEntry;
            var package = await ReadBytes(release.Filename);
            using (var sha1 = SHA1.Create())
            {
                var hash = Convert.ToHexString(sha1.ComputeHash(package));
                if (!string.Equals(hash, release.SHA1, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException($"{release.Filename} does not match the SHA1 of the release list.");
            }

            var packages = Directory.CreateDirectory(Path.Combine(root, "packages")).FullName;
            File.WriteAllBytes(Path.Combine(packages, release.Filename), package);

            var appFolder = Directory.CreateDirectory(Path.Combine(root, "app-" + release.Version)).FullName;
            using (var zip = new ZipArchive(new MemoryStream(package)))
            {
                foreach (var entry in zip.Entries.Where(e => e.FullName.StartsWith("lib/") && !e.FullName.EndsWith("/")))
                {
                    // lib/<framework>/<path> goes to app-<version>/<path>.
                    var relative = string.Join("/", entry.FullName.Split('/').Skip(2));
                    if (relative.Length == 0)
                        continue;

                    var target = Path.GetFullPath(Path.Combine(appFolder, relative));
                    if (!target.StartsWith(appFolder + Path.DirectorySeparatorChar))
                        throw new InvalidDataException($"{entry.FullName} points outside the app folder.");

                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }

            return release;
        }

        /// <summary>
        /// Starts the program (exeToStart, else the running one) from the newest app folder, then
        /// ends this process.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            InstalledVersion(out var root);
            if (root == null)
                throw new InvalidOperationException("The app is not installed by Squirrel, so it cannot be restarted from it.");

            var newest = Directory.GetDirectories(root, "app-*")
                .Select(d => (Folder: d, Version: TryParse(Path.GetFileName(d).Substring(4))))
                .Where(a => a.Version != null)
                .OrderBy(a => a.Version)
                .Last();
            var exe = Path.Combine(newest.Folder, exeToStart ?? Path.GetFileName(Environment.ProcessPath));

            Process.Start(new ProcessStartInfo(exe, arguments ?? string.Empty) { WorkingDirectory = newest.Folder });
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The version of the running app folder, and the install root, when the app runs from
        /// Squirrel's layout; else null.
        /// </summary>
        internal static SemanticVersion InstalledVersion(out string root)
        {
            root = null;
            var appFolder = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (!appFolder.Name.StartsWith("app-") || appFolder.Parent == null || !File.Exists(Path.Combine(appFolder.Parent.FullName, "Update.exe")))
                return null;

            var version = TryParse(appFolder.Name.Substring(4));
            if (version != null)
                root = appFolder.Parent.FullName;
            return version;
        }

        private static SemanticVersion TryParse(string version)
        {
            try
            {
                return new SemanticVersion(version);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private async Task<string> ReadText(string fileName) => System.Text.Encoding.UTF8.GetString(await ReadBytes(fileName));

        private async Task<byte[]> ReadBytes(string fileName)
        {
            if (Uri.TryCreate(_urlOrPath, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using var http = new HttpClient();
                return await http.GetByteArrayAsync(new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + fileName));
            }

            var folder = uri != null && uri.IsFile ? uri.LocalPath : _urlOrPath;
            return await File.ReadAllBytesAsync(Path.Combine(folder, fileName));
        }
    }
}
