/*
 * Keeps a recovery copy of an open project by saving it to temporary storage on a background loop.
 * Start stops any earlier run, stores the project and launches a loop that checks once a second
 * and saves when no save has happened yet or the last one is over 20 seconds old. Stop cancels the
 * loop, waits for it to end and deletes the temporary copy.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Studio.Core;
using EvveTra.Studio.Model;
using EvveTra.Studio.Resources;
using EvveTra.Studio.Services;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.IO
{
    public class ProjectAutoSaver
    {
        private const int _secondsBetweenSave = 20;
        private readonly EvveTra.Studio.Services.RecoveredProjectsManager _recoveredProjectsManager;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null until the first successful save and reset by Stop, so the first pass after Start
        /// always saves.
        /// </summary>
        private DateTime? _lastSavedToLocalTempStorage;
        private Project _project;
        private Task _autoSaverTask;

        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<ProjectAutoSaver>();

        public ProjectAutoSaver(EvveTra.Studio.Services.RecoveredProjectsManager recoveredProjectsManager)
        {
            _recoveredProjectsManager = recoveredProjectsManager;
        }

        public bool HasAutoSaverFailure { get; set; }

        public bool IsRunning
        {
            get { return _cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested; }
        }

        public void Start(Project project)
        {
            _logger?.LogDebug("Auto saver starting");

            // Stopping first means only one loop writes at a time and the previous project's
            // temporary copy is deleted.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                Stop();
            }

            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;
            _project = project;
            _autoSaverTask = Task.Run(async () =>
            {
                // Local to each run, so a new Start can log a failure again right away.
                var errorMessageLastPublishedAt = DateTime.MinValue;

                while (!token.IsCancellationRequested)
                {
                    // For example, a save at 10:00:00 is followed by the next one on the first
                    // one-second check after 10:00:20.
                    if (!_lastSavedToLocalTempStorage.HasValue || (_lastSavedToLocalTempStorage.Value.AddSeconds(_secondsBetweenSave) < DateTime.Now))
                    {
                        _logger?.LogDebug("Autosaving project " + _project?.Name);

                        try
                        {
                            var fileContent = ProjectSaver.CreateFileContentBytes(_project, true);

                            _recoveredProjectsManager.SaveProjectInTempStorage(_project.Name, fileContent);
                            _lastSavedToLocalTempStorage = DateTime.Now;
                        }
                        catch (Exception ex)
                        {
                            // Repeated failures are logged at most once every two minutes, and
                            // each failure adds a five-second wait before the next check.
                            if (errorMessageLastPublishedAt.AddMinutes(2) < DateTime.Now)
                            {
                                errorMessageLastPublishedAt = DateTime.Now;
                                _logger.LogError(ex, GetSaveToLocalErrorMessage(ex));
                            }

                            await Task.Delay(5000);
                        }
                    }

                    // Neither delay takes the token, so Stop's Wait can block until the current
                    // delay ends.
                    await Task.Delay(1000);
                }
            }, _cancellationTokenSource.Token);
        }

        public void Stop()
        {
            _logger?.LogDebug("Auto saver stop requested ");

            if (!IsRunning)
            {
                return;
            }

            _cancellationTokenSource?.Cancel();

            try
            {
                _autoSaverTask?.Wait();
            }
            catch (AggregateException)
            {
            }

            // Temporary copies are stored and deleted by project name.
            _recoveredProjectsManager.DeleteProjectInTempStorage(_project.Name);
            _lastSavedToLocalTempStorage = null;

            _logger?.LogDebug("Auto saver stopped");
        }

        private string GetSaveToLocalErrorMessage(Exception ex)
        {
            // The last save time is passed even when it is null.
            return string.Format(ProjectSaverRes.FailedToAutoSaveToLocal, _lastSavedToLocalTempStorage, _project.Name, ex.Message, ex);
        }
    }
}
