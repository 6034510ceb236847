/*
 * Wraps a Squirrel updater built from the configured package location to check for, announce,
 * install and relaunch into new releases. The constructor also registers install, uninstall and
 * every-run hooks that manage Start menu and desktop shortcuts and set the process app user model
 * id. Checks run on demand or from a background worker loop, and both paths go through
 * ForceUpdateCheck, which remembers the last version it found so UpdateAvailable fires once per
 * new version. Apply, restart, check and start polling do nothing unless the updater reports an
 * installed app.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Squirrel;
using System.ComponentModel;
using System.Linq;
using EvveTra.Infrastructure.Logging;
using IUpdateManager = EvveTra.Installer.UpdateManager.IUpdateManager;
using UpdateInfo = EvveTra.Installer.UpdateManager.UpdateInfo;

namespace EvveTra.Installer.UpdateManager
{
    public class SquirrelUpdateManager : IUpdateManager
    {
        private readonly ILogger _logger = DefaultLoggerFactory
            .CreateLogger<SquirrelUpdateManager>();
        private readonly Squirrel.UpdateManager _updateManager;
        /// <summary>
        /// Version of the last announced release; a later check that finds the same version returns
        /// it without raising the event again.
        /// </summary>
        private string _lastFoundVersion;
        private BackgroundWorker _updateCheckWorker;
        
        public bool HasAvailableUpdate { get; private set; }
        public bool PollingIsActive { get; private set; }
        public SquirrelUpdaterConfiguration Configuration { get; }

        public event UpdateAvailableDelegate UpdateAvailable;

        public SquirrelUpdateManager(SquirrelUpdaterConfiguration configuration)
        {
            Configuration = configuration;
            _updateManager = new Squirrel.UpdateManager(Configuration.PackageUri);
            SquirrelAwareApp.HandleEvents(OnAppInstall, onAppUninstall: OnAppUninstall, onEveryRun: OnAppRun);
        }

        public Task ApplyUpdate()
        {
            if (IsIstallerValid())
            {
                _logger?.LogInformation("About to apply update");
                return _updateManager.UpdateApp();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gates the update actions on IsInstalledApp; when it is false, callers return early,
        /// return null or return a completed task.
        /// </summary>
        private bool IsIstallerValid()
        {
            return _updateManager.IsInstalledApp;
        }

        public void RestartApp(string exeToStart = null, string arguments = null)
        {
            if (IsIstallerValid())
            {
                _logger?.LogInformation("About to restart application");
                Squirrel.UpdateManager.RestartApp(exeToStart, arguments);
            }
        }

        public async Task<UpdateInfo> ForceUpdateCheck()
        {
            if (!IsIstallerValid())
            {
                return null;
            }
            
            _logger?.LogInformation("About to check for updates");
            
            var squirrelUpdateInfo = await _updateManager
                .CheckForUpdate(intention:UpdaterIntention.Update);
            
            // Returns null when the check yields nothing or lists no releases to apply.
            if (squirrelUpdateInfo is null || !squirrelUpdateInfo.ReleasesToApply.Any())
            {
                return null;
            }
            
            var updateInfo = new UpdateInfo
            {
                Version = squirrelUpdateInfo.FutureReleaseEntry.Version.ToString()
            };
            
            // Example: the first check finds 2.0.0, stores it and raises the event; a later check
            // that finds 2.0.0 again returns here without raising it.
            if (!(_lastFoundVersion is null) && _lastFoundVersion == updateInfo.Version)
            {
                return updateInfo;
            }

            _lastFoundVersion = updateInfo.Version;
            // Set before the event is raised, and this flag also ends the polling loop.
            HasAvailableUpdate = true;
            UpdateAvailable?.Invoke(updateInfo);
            
            return updateInfo;
        }

        public void StartPoll()
        {
            if (!IsIstallerValid())
            {
                return;
            }
            
            if (PollingIsActive)
            {
                // A second start throws, so two workers never run together; StopPoll resets the
                // flag.
                throw new ApplicationException("Polling is already started");
            }
            
            PollingIsActive = true;
            
            // With a zero interval, polling is marked active but no worker starts, so only forced
            // checks run.
            if (Configuration.UpdateInterval.TotalMilliseconds == 0)
            {
                return;
            }

            _updateCheckWorker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true
            };
            _updateCheckWorker.DoWork += CheckForUpdates;
            _updateCheckWorker.RunWorkerAsync();
        }

        public void StopPoll()
        {
            // Cancellation is only requested; the worker sees it on its next pass, within about a
            // second.
            _updateCheckWorker?.CancelAsync();
            PollingIsActive = false;
        }

        private void CheckForUpdates(object sender, DoWorkEventArgs e)
        {
            // The timer starts when the worker starts, so the first check comes after one full
            // interval rather than at once.
            var workerStartProcessTime = DateTime.Now;
            var updateInterval = Configuration.UpdateInterval.TotalMilliseconds;

            var worker = (BackgroundWorker)sender;

            // Example with the default one hour: the loop wakes every second and runs a check once
            // more than 3,600,000 ms have passed, then restarts the timer. It ends when
            // cancellation is requested or an update has been found.
            while (!worker.CancellationPending && !HasAvailableUpdate)
            {
                var currentTime = DateTime.Now;
                var substraction = currentTime.Subtract(workerStartProcessTime);
                
                if (substraction.TotalMilliseconds > updateInterval)
                {
                    try
                    {
                        // Blocks this worker thread on the async check; exceptions are swallowed,
                        // so a failed check just waits for the next interval.
                        ForceUpdateCheck().Wait();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    workerStartProcessTime = DateTime.Now;
                }

                System.Threading.Thread.Sleep(1000);
            }
        }

        private static void OnAppInstall(SemanticVersion version, IAppTools tools)
        {
            tools.CreateShortcutForThisExe(ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }

        private static void OnAppUninstall(SemanticVersion version, IAppTools tools)
        {
            tools.RemoveShortcutForThisExe(ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }

        private static void OnAppRun(SemanticVersion version, IAppTools tools, bool firstRun)
        {
            tools.SetProcessAppUserModelId();
        }

        public void Dispose()
        {
            _updateManager?.Dispose();
        }
    }
}
