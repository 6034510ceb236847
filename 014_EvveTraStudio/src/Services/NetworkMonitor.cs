/*
 * Tracks whether an HTTP status endpoint answers, probing it from a background worker and, before
 * any check has completed, from the HasInternet getter. Both paths go through DoCheckConnection,
 * which caches the result and raises both change events only when it differs from the cached
 * value.
 */
using System;
using System.Net.Http;
using System.Reactive.Linq;
using EvveTra.Infrastructure.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace EvveTra.Studio.Services
{
    public class NetworkMonitor : System.ComponentModel.INotifyPropertyChanged, INetworkMonitor
    {
        private readonly ILogger _logger;
        private readonly WorkerThread _worker;
        private readonly string _statusUrl;
        private bool _hasInternet;

        /// <summary>
        /// Returns true only when a GET to url succeeds within timeoutMs; timeouts, network errors
        /// and non-success statuses all land in the catch and give false.
        /// </summary>
        public static bool CheckForInternetConnection(int timeoutMs = 10000, string url = null)
        {
            try
            {
                if (url == null)
                {
                    url = "https://id.sample-vendor.example/status";
                }

                var client = new HttpClient();
                // Asks for the connection to be closed after each probe's response.
                client.DefaultRequestHeaders.ConnectionClose = true;
                client.Timeout = TimeSpan.FromMilliseconds(timeoutMs);
                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                var response = client.Send(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private object locker = new object();
        private bool _connectionIsInitiallyChecked;

        public event EventHandler<NetworkMonitorEventArgs> InternetConnectivityChanged;

        public bool HasInternet
        {
            get {
                if (!_connectionIsInitiallyChecked)
                {
                    // Double-checked lock: reads before any completed check probe synchronously,
                    // and a caller that waited here finds the flag set and skips probing again.
                    lock (locker)
                    {
                        if (!_connectionIsInitiallyChecked)
                        {
                            DoCheckConnection();
                        }
                    }
                }

                return _hasInternet;
            } 
        }

        /// <summary>
        /// The probed address comes from the configuration's NetworkStatusUrl; without it the
        /// authorisation service's status page is probed.
        /// </summary>
        public NetworkMonitor(ILogger<NetworkMonitor> logger, IConfiguration configuration)
        {
            _logger = logger;
            _statusUrl = configuration["NetworkStatusUrl"];
            _worker = new WorkerThread(DoCheckConnection, "InternetConnectionCheckThread", TimeSpan.FromSeconds(10));
            _worker.Start();
        }

        private void DoCheckConnection()
        {
            // Uses a shorter 4000 ms timeout than the static default. Because _hasInternet starts
            // false, a failing first probe raises no events, while a succeeding one raises both
            // with true.
            var internetConnectionChanged =
                CheckForInternetConnection(4000, _statusUrl);
            
            if (internetConnectionChanged != _hasInternet)
            {
                _hasInternet = internetConnectionChanged;
                _logger.LogInformation("Internet connectivity changed to {networkStatus}", HasInternet);
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(HasInternet)));
                InternetConnectivityChanged?.Invoke(this, new NetworkMonitorEventArgs(HasInternet));
            }

            // Set after every probe, success or not, so later HasInternet reads return the cached
            // value without probing.
            _connectionIsInitiallyChecked = true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
