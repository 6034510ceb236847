// Stand-in for Tmds.MDns (multicast DNS service discovery), which the package feed does not serve:
// ServiceBrowser finds the instances of a DNS-SD service type on the local network, doing the
// multicast DNS work through Makaretu.Dns.Multicast. An instance is announced once, when its PTR,
// SRV and TXT records and an address of its host are known; records missing from an answer are
// asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Makaretu.Dns;

namespace Tmds.MDns
{
    public class ServiceAnnouncement
    {
        /// <summary>The service type, for example "_http._tcp".</summary>
        public string Type { get; internal set; }

        public IList<IPAddress> Addresses { get; internal set; }

        /// <summary>The TXT strings, "key=value".</summary>
        public IList<string> Txt { get; internal set; }
    }

    public class ServiceAnnouncementEventArgs : EventArgs
    {
        public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement)
        {
            Announcement = announcement;
        }

        public ServiceAnnouncement Announcement { get; }
    }

    public class ServiceBrowser
    {
        private readonly object _lock = new object();
        private readonly HashSet<DomainName> _instances = new HashSet<DomainName>();
        private readonly HashSet<DomainName> _announced = new HashSet<DomainName>();
        private readonly Dictionary<DomainName, SRVRecord> _services = new Dictionary<DomainName, SRVRecord>();
        private readonly Dictionary<DomainName, TXTRecord> _texts = new Dictionary<DomainName, TXTRecord>();
        private readonly Dictionary<DomainName, HashSet<IPAddress>> _addresses = new Dictionary<DomainName, HashSet<IPAddress>>();
        private MulticastService _mdns;
        private string _serviceType;
        private DomainName _serviceName;
        private SynchronizationContext _synchronizationContext;

        public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;

        /// <summary>
        /// Starts looking for instances of serviceType ("_name._tcp"). With
        /// useSynchronizationContext, ServiceAdded is raised through the synchronization context of
        /// the calling thread, if it has one; else on a network thread.
        /// </summary>
        public void StartBrowse(string serviceType, bool useSynchronizationContext = true)
        {
            if (_mdns != null)
                throw new InvalidOperationException("The browser is already started.");

            _serviceType = serviceType;
            _serviceName = new DomainName(serviceType + ".local");
            _synchronizationContext = useSynchronizationContext ? SynchronizationContext.Current : null;
            _mdns = new MulticastService();
            _mdns.AnswerReceived += (sender, e) => OnAnswer(e.Message);
            _mdns.Start();
            _mdns.SendQuery(_serviceName, type: DnsType.PTR);
        }

        private void OnAnswer(Message message)
        {
            var ready = new List<ServiceAnnouncement>();
            var queries = new List<(DomainName Name, DnsType Type)>();
            lock (_lock)
            {
                foreach (var record in message.Answers.Concat(message.AdditionalRecords))
                {
                    switch (record)
                    {
                        case PTRRecord ptr when ptr.Name == _serviceName:
                            _instances.Add(ptr.DomainName);
                            break;
                        case SRVRecord srv:
                            _services[srv.Name] = srv;
                            break;
                        case TXTRecord txt:
                            _texts[txt.Name] = txt;
                            break;
                        case AddressRecord address:
                            if (!_addresses.TryGetValue(address.Name, out var set))
                                _addresses[address.Name] = set = new HashSet<IPAddress>();
                            set.Add(address.Address);
                            break;
                    }
                }

                foreach (var instance in _instances.Where(i => !_announced.Contains(i)))
                {
                    _services.TryGetValue(instance, out var srv);
                    _texts.TryGetValue(instance, out var txt);
                    HashSet<IPAddress> addresses = null;
                    if (srv != null)
                        _addresses.TryGetValue(srv.Target, out addresses);

                    if (srv == null)
                        queries.Add((instance, DnsType.SRV));
                    if (txt == null)
                        queries.Add((instance, DnsType.TXT));
                    if (srv != null && addresses == null)
                    {
                        queries.Add((srv.Target, DnsType.A));
                        queries.Add((srv.Target, DnsType.AAAA));
                    }

                    if (srv == null || txt == null || addresses == null)
                        continue;

                    _announced.Add(instance);
                    ready.Add(new ServiceAnnouncement { Type = _serviceType, Addresses = addresses.ToList(), Txt = txt.Strings.ToList() });
                }
            }

            foreach (var (name, type) in queries)
                _mdns.SendQuery(name, type: type);

            foreach (var announcement in ready)
            {
                var args = new ServiceAnnouncementEventArgs(announcement);
                if (_synchronizationContext != null)
                    _synchronizationContext.Post(_ => ServiceAdded?.Invoke(this, args), null);
                else
                    ServiceAdded?.Invoke(this, args);
            }
        }
    }
}
