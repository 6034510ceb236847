using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using EvveTra.Can.Hid;
using EvveTra.Can.Kvaser;
using EvveTra.Communication.Ports;
using EvveTra.Studio.Core;
using Microsoft.Extensions.Logging;

namespace EvveTra.Communication.Services
{
    public enum InterfacesChangedAction
    {
        Added,
        Removed
    }

    public delegate void InterfacesChangedDelegate(ICanInterfaceInfo canInterfaceInfo, InterfacesChangedAction action);

    /// <summary>
    /// Keeps the list of PC interfaces to the bus: the channels of the Kvaser interfaces, the
    /// MCUs and programming interfaces on USB-HID, and the serial ports. ScanInterfaces looks
    /// again (the Studio calls it when USB devices change) and reports each interface that came
    /// or went, by Id; an interface that stays keeps its info object.
    /// </summary>
    public class InterfaceScanner
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<InterfaceScanner>();
        private readonly object _lock = new object();
        private List<ICanInterfaceInfo> _interfaces = new List<ICanInterfaceInfo>();

        public event InterfacesChangedDelegate InterfacesChanged;

        /// <summary>
        /// Lists the interfaces present now.
        /// </summary>
        public InterfaceScanner()
        {
            ScanInterfaces();
        }

        public IEnumerable<ICanInterfaceInfo> Interfaces
        {
            get
            {
                lock (_lock)
                {
                    return _interfaces.ToArray();
                }
            }
        }

        public void ScanInterfaces()
        {
            var found = FindInterfaces();

            List<ICanInterfaceInfo> removed;
            List<ICanInterfaceInfo> added;
            lock (_lock)
            {
                removed = _interfaces.Where(i => found.All(f => f.Id != i.Id)).ToList();
                added = found.Where(f => _interfaces.All(i => i.Id != f.Id)).ToList();
                _interfaces = _interfaces.Except(removed).Concat(added).ToList();
            }

            foreach (var canInterfaceInfo in removed)
            {
                _logger?.LogInformation("Interface {interfaceDescription} removed", canInterfaceInfo.Description);
                InterfacesChanged?.Invoke(canInterfaceInfo, InterfacesChangedAction.Removed);
            }
            foreach (var canInterfaceInfo in added)
            {
                _logger?.LogInformation("Interface {interfaceDescription} added", canInterfaceInfo.Description);
                InterfacesChanged?.Invoke(canInterfaceInfo, InterfacesChangedAction.Added);
            }
        }

        private List<ICanInterfaceInfo> FindInterfaces()
        {
            var interfaces = new List<ICanInterfaceInfo>();
            AddFound(interfaces, "Kvaser", () => KvaserChannelEnumerator.GetChannels()
                .Select(c => new KvaserInterfaceInfo(c.ChannelId, c.Name)));
            // Only the HID devices of the maker: an MCU or a programming interface.
            AddFound(interfaces, "USB-HID", () => McuHidCanAdapterEnumerator.GetDevices()
                .Where(d => d.Manufacturer != null && d.Manufacturer.IndexOf("EvveTra", StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(d => new HidInterfaceInfo(d)));
            AddFound(interfaces, "serial", () => SerialPort.GetPortNames()
                .Select(p => new ComInterfaceInfo(p)));
            return interfaces;
        }

        /// <summary>
        /// A kind of interface whose driver is missing lists nothing.
        /// </summary>
        private void AddFound(List<ICanInterfaceInfo> interfaces, string kind, Func<IEnumerable<ICanInterfaceInfo>> find)
        {
            try
            {
                interfaces.AddRange(find());
            }
            catch (Exception ex)
            {
                _logger?.LogInformation(ex, "No {kind} interfaces listed", kind);
            }
        }
    }
}
