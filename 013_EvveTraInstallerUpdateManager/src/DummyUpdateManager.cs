/*
 * Stands in for the update manager without doing any update work: every call returns at once,
 * ApplyUpdate hands back an already completed task, ForceUpdateCheck yields null and
 * UpdateAvailable is never raised.
 */
using System.Threading.Tasks;

namespace EvveTra.Installer.UpdateManager
{
    public class DummyUpdateManager : IUpdateManager
    {
        public event UpdateAvailableDelegate UpdateAvailable;
        
        /// <summary>
        /// Never assigned, so both flags always read false.
        /// </summary>
        public bool HasAvailableUpdate { get; }
        
        public bool PollingIsActive { get; }
        
        public Task ApplyUpdate()
        {
            return Task.CompletedTask;
        }

        public void RestartApp(string exeToStart = null, string arguments = null)
        {
        }

        public Task<UpdateInfo> ForceUpdateCheck()
        {
            return Task.FromResult((UpdateInfo) null);
        }

        public void StartPoll()
        {
        }

        public void StopPoll()
        {
        }

        public void Dispose()
        {
        }
    }
}
