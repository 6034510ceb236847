/*
 * Carries an internet availability flag, fixed at construction, to network monitor event handlers.
 */
using System;
using System.Net.NetworkInformation;

namespace EvveTra.Studio.Services
{
    public class NetworkMonitorEventArgs : EventArgs
    {
        public bool HasInternet { get; }

        public NetworkMonitorEventArgs(bool hasInternet)
        {
            HasInternet = hasInternet;
        }
    }
}
