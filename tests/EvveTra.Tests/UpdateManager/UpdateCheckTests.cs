using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvveTra.Installer.UpdateManager;
using Xunit;

namespace EvveTra.Tests.UpdateManager
{
    /// <summary>
    /// The tests move the program's folder (AppContext.BaseDirectory) into an install layout, so
    /// they run alone, after the other tests.
    /// </summary>
    [CollectionDefinition(nameof(AppFolderCollection), DisableParallelization = true)]
    public class AppFolderCollection
    {
    }

    /// <summary>
    /// The Studio's update check through 013's SquirrelUpdateManager, for a program installed in
    /// Squirrel's layout (Update.exe beside app-1.2.0) against a local release folder.
    /// </summary>
    [Collection(nameof(AppFolderCollection))]
    public class UpdateCheckTests : IDisposable
    {
        private const string BaseDirectoryKey = "APP_CONTEXT_BASE_DIRECTORY";
        private readonly object _baseDirectory = AppContext.GetData(BaseDirectoryKey);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "evvetra-update-" + Guid.NewGuid().ToString("N"));

        public UpdateCheckTests()
        {
            var appFolder = Directory.CreateDirectory(Path.Combine(_root, "install", "app-1.2.0")).FullName;
            File.WriteAllText(Path.Combine(_root, "install", "Update.exe"), string.Empty);
            Directory.CreateDirectory(Path.Combine(_root, "releases"));
            AppContext.SetData(BaseDirectoryKey, appFolder + Path.DirectorySeparatorChar);
        }

        public void Dispose()
        {
            AppContext.SetData(BaseDirectoryKey, _baseDirectory);
            Directory.Delete(_root, true);
        }

        private SquirrelUpdateManager ManagerWithReleases(params string[] versions)
        {
            File.WriteAllLines(Path.Combine(_root, "releases", "RELEASES"),
                versions.Select(v => $"{new string('0', 40)} EvveTra.Studio-{v}-full.nupkg 1024"));
            return new SquirrelUpdateManager(new SquirrelUpdaterConfiguration { PackageUri = Path.Combine(_root, "releases") });
        }

        [Fact]
        public async Task ANewerReleaseIsTheUpdateAndIsAnnouncedOnce()
        {
            using var manager = ManagerWithReleases("1.1.0", "1.3.0", "1.2.0");
            var announced = new List<string>();
            manager.UpdateAvailable += info => announced.Add(info.Version);

            var update = await manager.ForceUpdateCheck();

            Assert.Equal("1.3.0", update.Version);
            Assert.True(manager.HasAvailableUpdate);
            // Found again, the same version is returned but not announced again.
            Assert.Equal("1.3.0", (await manager.ForceUpdateCheck()).Version);
            Assert.Equal(new[] { "1.3.0" }, announced);
        }

        [Fact]
        public async Task NoNewerReleaseMeansNoUpdate()
        {
            using var manager = ManagerWithReleases("1.1.0", "1.2.0");
            var announced = false;
            manager.UpdateAvailable += info => announced = true;

            Assert.Null(await manager.ForceUpdateCheck());
            Assert.False(manager.HasAvailableUpdate);
            Assert.False(announced);
        }

        [Fact]
        public void AWorkerStoppedBeforePollingRestartsChecksNoMore()
        {
            using var manager = ManagerWithReleases("1.3.0");
            manager.Configuration.UpdateInterval = TimeSpan.FromMilliseconds(100);
            manager.StartPoll();
            // Lets the first worker read its interval and go to sleep.
            System.Threading.Thread.Sleep(200);
            manager.StopPoll();
            // The new worker would wait an hour before its first check.
            manager.Configuration.UpdateInterval = TimeSpan.FromHours(1);
            manager.StartPoll();

            // The stopped worker wakes after one second; had it missed its cancellation, it would
            // check and find 1.3.0.
            System.Threading.Thread.Sleep(2500);
            manager.StopPoll();

            Assert.False(manager.HasAvailableUpdate);
        }
    }
}
