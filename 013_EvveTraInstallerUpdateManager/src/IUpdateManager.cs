/*
 * Contract for update handling; in the Squirrel implementation a forced check or polling raises
 * UpdateAvailable and sets HasAvailableUpdate, and ApplyUpdate and RestartApp then install and
 * relaunch.
 */
using System;
using System.Threading.Tasks;

namespace EvveTra.Installer.UpdateManager
{
    public interface IUpdateManager: IDisposable
    {
        event UpdateAvailableDelegate UpdateAvailable;
        
        bool HasAvailableUpdate { get; }
        
        bool PollingIsActive { get; }
        
        Task<UpdateInfo> ForceUpdateCheck();
        
        Task ApplyUpdate();
        
        void RestartApp(string exeToStart = null, string arguments = null);

        void StartPoll();
        
        void StopPoll();
    }
}
