using System;
using System.ComponentModel;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// Whether the cloud can be reached; changes are raised as PropertyChanged(HasInternet) and
    /// InternetConnectivityChanged.
    /// </summary>
    public interface INetworkMonitor : INotifyPropertyChanged
    {
        bool HasInternet { get; }
        event EventHandler<NetworkMonitorEventArgs> InternetConnectivityChanged;
    }
}
