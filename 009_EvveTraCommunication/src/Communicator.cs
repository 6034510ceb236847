using System;
using System.ComponentModel;
using EvveTra.Can;
using EvveTra.Can.ComPort;
using EvveTra.Can.Hid;
using EvveTra.Can.J1939;
using EvveTra.Can.Kvaser;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000;
using EvveTra.Communication.Ports;
using EvveTra.Studio.Core;
using Microsoft.Extensions.Logging;

namespace EvveTra.Communication
{
    /// <summary>
    /// The Studio's connection to the bus: an NMEA 2000 controller on the CAN adapter of the
    /// chosen interface. SetCurrentInterface builds a new controller for the interface; Start goes
    /// online (opens the adapter and claims an address), Stop goes offline. Subscribers of the
    /// events keep them across interface changes. Adapter faults, such as the interface being
    /// unplugged, take the Studio offline and are reported on CommunicationErrorOccurred, unless
    /// DisconnecExpected announced them.
    /// </summary>
    public class Communicator : IJ1939Controller, INotifyPropertyChanged, IDisposable
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<Communicator>();
        private readonly object _lock = new object();
        private J1939Controller _controller;
        private Action _connectRequired;
        /// <summary>
        /// Set by DisconnecExpected and read and cleared by OnAdapterError. Volatile, so a write
        /// from one thread is seen by the handler on another.
        /// </summary>
        private volatile bool _disconnectExpected;
        private byte _studioEvveTraId = 254;
        private int _canTapAddress;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<string, Exception> CommunicationErrorOccurred;

        public event ParameterGroupUpdatedDelegate ParameterGroupUpdated;
        public event EventHandler<ParameterGroupRequestedEventArgs> ParameterGroupRequested;
        public event EventHandler<AddressStateChangedEventArgs> AddressChanged;
        public event ParameterGroupDiscardedDelegate ParameterGroupDiscarded;
        public event ParameterGroupReceivedDelegate ParameterGroupReceived;
        public event CanFrameReceivedDelegate CanFrameReceived;
        public event CanFrameSentDelegate CanFrameSent;

        public ICanInterfaceInfo CurrentInterface { get; private set; }

        public ICanAdapter CanAdapter => _controller?.CanAdapter;

        public IParameterGroupFactory ParameterGroupFactory => _controller?.ParameterGroupFactory;

        public bool IsStarted => _controller?.IsStarted ?? false;

        /// <summary>
        /// The claimed address, 0xFE (no address) while offline or claiming.
        /// </summary>
        public byte Address => _controller?.Address ?? 0xFE;

        public bool IsAddressClaimed => _controller?.IsAddressClaimed ?? false;

        /// <summary>
        /// The Studio's own id among the EvveTra units, the source of its EvveTra messages.
        /// </summary>
        public byte StudioEvveTraId
        {
            get => _studioEvveTraId;
            set
            {
                _studioEvveTraId = value;
                OnPropertyChanged(nameof(StudioEvveTraId));
            }
        }

        public int CanTapAddress
        {
            get => _canTapAddress;
            set
            {
                _canTapAddress = value;
                OnPropertyChanged(nameof(CanTapAddress));
            }
        }

        /// <summary>
        /// Called when the bus is needed while no interface is online (the Studio then shows its
        /// connect dialog).
        /// </summary>
        public void SetConnectRequiredCallback(Action connectRequired)
        {
            _connectRequired = connectRequired;
        }

        /// <summary>
        /// Goes offline on the current interface and prepares the controller for the given one
        /// (none when null); Start goes online on it.
        /// </summary>
        public void SetCurrentInterface(ICanInterfaceInfo canInterfaceInfo)
        {
            // Serializes interface swaps. Property change events are raised after the lock, so
            // their handlers never run while it is held.
            lock (_lock)
            {
                var previous = _controller;
                if (previous != null)
                {
                    // The old controller is stopped only if it is online. It is always detached,
                    // so its late events, adapter errors included, no longer reach this class's
                    // subscribers.
                    if (previous.IsStarted)
                    {
                        previous.Stop();
                    }
                    Detach(previous);
                }

                // Null leaves no controller, and Start then calls the connect-required callback.
                // An interface type without an adapter makes CreateAdapter throw ArgumentException
                // here.
                _controller = canInterfaceInfo == null ? null : CreateController(canInterfaceInfo);
                if (_controller != null)
                {
                    Attach(_controller);
                }
                CurrentInterface = canInterfaceInfo;
            }

            _logger?.LogInformation("Current interface {interfaceDescription}", canInterfaceInfo?.Description);
            OnPropertyChanged(nameof(CurrentInterface));
            OnPropertyChanged(nameof(IsStarted));
            OnPropertyChanged(nameof(Address));
        }

        public void Start()
        {
            // Local copy, so a concurrent SetCurrentInterface cannot swap the controller between
            // the null check and the calls below.
            var controller = _controller;
            if (controller == null)
            {
                _connectRequired?.Invoke();
                return;
            }

            // Cleared on every start, so a drop announced during an earlier session cannot hide a
            // real fault in this one.
            _disconnectExpected = false;
            try
            {
                controller.Start();
                _logger?.LogInformation("Online on {interfaceDescription}", CurrentInterface?.Description);
            }
            catch (Exception ex)
            {
                // A failed start is stopped again and reported on CommunicationErrorOccurred
                // instead of being thrown to the caller.
                controller.Stop();
                _logger?.LogWarning(ex, "Could not go online on {interfaceDescription}", CurrentInterface?.Description);
                CommunicationErrorOccurred?.Invoke($"Could not go online on {CurrentInterface?.Description}: {ex.Message}", ex);
            }
            // Raised whether the start succeeded or failed, because IsStarted is read from the
            // controller.
            OnPropertyChanged(nameof(IsStarted));
        }

        public void Stop()
        {
            var controller = _controller;
            // Does nothing when offline, so OnAdapterError can call it even after the controller
            // has already stopped.
            if (controller == null || !controller.IsStarted)
            {
                return;
            }

            controller.Stop();
            _logger?.LogInformation("Offline");
            OnPropertyChanged(nameof(IsStarted));
            OnPropertyChanged(nameof(Address));
        }

        /// <summary>
        /// The interface is about to drop off (its unit leaves for the bootloader or restarts):
        /// the drop takes the Studio offline without an error.
        /// </summary>
        public void DisconnecExpected()
        {
            // Covers only the next adapter error. That error, or the next Start, clears it.
            _disconnectExpected = true;
        }

        public void Write(IParameterGroup pg)
        {
            WhenOnline(c => c.Write(pg));
        }

        public void Write(IParameterGroup pg, int destinationAddress)
        {
            WhenOnline(c => c.Write(pg, destinationAddress));
        }

        public void Write(IParameterGroup pg, ConnectionMethod connectionMethod)
        {
            WhenOnline(c => c.Write(pg, connectionMethod));
        }

        public void Write(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod)
        {
            WhenOnline(c => c.Write(pg, destinationAddress, connectionMethod));
        }

        public void Write(CanFrame canFrame)
        {
            WhenOnline(c => c.Write(canFrame));
        }

        public void Dispose()
        {
            // Stops and detaches the controller and leaves none, so later writes only call the
            // connect-required callback.
            SetCurrentInterface(null);
        }

        /// <summary>
        /// The controller the program runs on the bus: the NMEA 2000 factory and handlers.
        /// </summary>
        private static J1939Controller CreateController(ICanInterfaceInfo canInterfaceInfo)
        {
            var configuration = new N2kControllerConfiguration(new N2kParameterGroupFactory()).UseNmea2000Compability();
            return new J1939Controller(configuration, CreateAdapter(canInterfaceInfo));
        }

        private static ICanAdapter CreateAdapter(ICanInterfaceInfo canInterfaceInfo)
        {
            switch (canInterfaceInfo)
            {
                case KvaserInterfaceInfo kvaser:
                    return new KvaserCanAdapter(kvaser.ChannelNumber);
                case HidInterfaceInfo hid:
                    return new McuHidCanAdapter(hid.DeviceInfo);
                case ComInterfaceInfo com:
                    return new ComPortCanAdapter(com.PortName);
                default:
                    throw new ArgumentException($"No CAN adapter for interface {canInterfaceInfo.Description}", nameof(canInterfaceInfo));
            }
        }

        private void WhenOnline(Action<J1939Controller> write)
        {
            var controller = _controller;
            // A write while offline is neither queued nor thrown. It is dropped after the
            // connect-required callback is called.
            if (controller == null || !controller.IsStarted)
            {
                _connectRequired?.Invoke();
                return;
            }

            write(controller);
        }

        private void Attach(J1939Controller controller)
        {
            controller.ParameterGroupUpdated += OnParameterGroupUpdated;
            controller.ParameterGroupRequested += OnParameterGroupRequested;
            controller.AddressChanged += OnAddressChanged;
            controller.ParameterGroupDiscarded += OnParameterGroupDiscarded;
            controller.ParameterGroupReceived += OnParameterGroupReceived;
            controller.CanFrameReceived += OnCanFrameReceived;
            controller.CanFrameSent += OnCanFrameSent;
            // This handler is on the adapter, not the controller. Detach must remove every handler
            // added here, or a replaced controller keeps calling into this class.
            controller.CanAdapter.ErrorOccurred += OnAdapterError;
        }

        private void Detach(J1939Controller controller)
        {
            controller.ParameterGroupUpdated -= OnParameterGroupUpdated;
            controller.ParameterGroupRequested -= OnParameterGroupRequested;
            controller.AddressChanged -= OnAddressChanged;
            controller.ParameterGroupDiscarded -= OnParameterGroupDiscarded;
            controller.ParameterGroupReceived -= OnParameterGroupReceived;
            controller.CanFrameReceived -= OnCanFrameReceived;
            controller.CanFrameSent -= OnCanFrameSent;
            controller.CanAdapter.ErrorOccurred -= OnAdapterError;
        }

        private void OnAdapterError(string message, Exception ex)
        {
            // Read and cleared together, so one announcement excuses exactly one fault.
            var expected = _disconnectExpected;
            _disconnectExpected = false;
            _logger?.LogInformation(ex, "Interface fault, expected: {expected}", expected);

            // Every fault takes the Studio offline. The expected flag only suppresses the error
            // report.
            Stop();
            if (!expected)
            {
                CommunicationErrorOccurred?.Invoke(message, ex);
            }
        }

        private void OnParameterGroupUpdated(IParameterGroup parameterGroup) => ParameterGroupUpdated?.Invoke(parameterGroup);

        /// <summary>
        /// Re-raised with this class as sender. Subscribers then see one stable source, even though
        /// the controller is replaced on each interface change.
        /// </summary>
        private void OnParameterGroupRequested(object sender, ParameterGroupRequestedEventArgs e) => ParameterGroupRequested?.Invoke(this, e);

        private void OnAddressChanged(object sender, AddressStateChangedEventArgs e)
        {
            AddressChanged?.Invoke(this, e);
            // Address is read from the controller, so bindings are told it changed along with the
            // claim state.
            OnPropertyChanged(nameof(Address));
        }

        private void OnParameterGroupDiscarded(IMultiPacketCanFrameCollection canFrameCollection, SourceInfo sourceInfo) => ParameterGroupDiscarded?.Invoke(canFrameCollection, sourceInfo);

        private void OnParameterGroupReceived(IParameterGroup parameterGroup, SourceInfo sourceInfo) => ParameterGroupReceived?.Invoke(parameterGroup, sourceInfo);

        private void OnCanFrameReceived(CanFrame canFrame) => CanFrameReceived?.Invoke(canFrame);

        private void OnCanFrameSent(CanFrame canFrame) => CanFrameSent?.Invoke(canFrame);

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
