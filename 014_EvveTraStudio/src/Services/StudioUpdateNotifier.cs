using System;
using EvveTra.Installer.UpdateManager;
using EvveTra.Studio.Core.EventAggregator;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The Studio's update check: polls the update manager and, when a newer Studio is available,
    /// publishes a notification that the status row shows. Polling starts with Start.
    /// </summary>
    public class StudioUpdateNotifier : IDisposable
    {
        private readonly IUpdateManager _updateManager;
        private readonly IEventAggregator _eventAggregator;

        public StudioUpdateNotifier(IUpdateManager updateManager, IEventAggregator eventAggregator)
        {
            _updateManager = updateManager;
            _eventAggregator = eventAggregator;
        }

        public void Start()
        {
            _updateManager.UpdateAvailable += OnUpdateAvailable;
            _updateManager.StartPoll();
        }

        public void Dispose()
        {
            _updateManager.UpdateAvailable -= OnUpdateAvailable;
            _updateManager.StopPoll();
        }

        private void OnUpdateAvailable(UpdateInfo updateInfo)
        {
            _eventAggregator.Publish(new NotificationMessage
            {
                Severity = Severity.Info,
                Title = "EvveTra Studio",
                Message = $"A new version of EvveTra Studio ({updateInfo?.Version}) is available."
            });
        }
    }
}
