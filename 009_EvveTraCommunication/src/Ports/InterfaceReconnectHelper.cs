/*
 * Waits for a CAN interface to drop off the scanner's list and come back, then makes sure the
 * communicator is started on it again. The static entry points build an instance that subscribes
 * to the scanner's InterfacesChanged event, run Start, and dispose the instance to unsubscribe.
 * Start takes the firmware path when units and a desired program were given, and the
 * config-loading path otherwise. Both paths call DisconnecExpected, then wait for a removal and
 * then an addition. The two waits share a single ManualResetEvent, and the _waitForDisconnect and
 * _waitForConnect flags tell the event handler which change should signal it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvveTra.Can;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Communication.Services;
using EvveTra.Infrastructure.Threading;
using EvveTra.Studio.Core;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading;

namespace EvveTra.Communication.Ports
{
    public class InterfaceReconnectHelper : IDisposable
    {
        private readonly ILogger _logger = StudioLoggerFactory.CreateLogger<InterfaceReconnectHelper>();

        private const int _timeoutSeconds = 30;
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);
        private bool _isFirmwareUpgrade = true;
        private ICanInterfaceInfo _interfaceInfo;
        private Communicator _communicator;
        private InterfaceScanner _interfaceScanner;
        private readonly IEnumerable<InterfaceReconnectDeviceInfo> _units;
        private readonly ProgramType _desiredProgramType;
        private bool _waitForConnect;
        private bool _waitForDisconnect;

        /// <summary>
        /// Only two product codes count per interface kind. For example, a HidInterfaceInfo with
        /// product code 105 returns false, because 105 is listed only for ComInterfaceInfo; any
        /// other interface type always returns false.
        /// </summary>
        public static bool InterfaceMightDisconnect(ICanInterfaceInfo interfaceInfo, uint productCode)
        {
            if (interfaceInfo is HidInterfaceInfo)
            {
                if (productCode == 102u
                 || productCode == 101u)
                {
                    return true;
                }
            }
            if (interfaceInfo is ComInterfaceInfo)
            {
                if (productCode == 107u
                 || productCode == 105u)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool InterfaceWillDisconnect(ICanInterfaceInfo interfaceInfo, uint productCode, ProgramType currentProgram, ProgramType expectedProgram)
        {
            // If we have already jumped into bootloader, there will be no disconnect.
            if (currentProgram == expectedProgram)
            {
                return false;
            }

            // Else, based on product code and interface
            return InterfaceMightDisconnect(interfaceInfo, productCode);

        }

        /// <summary>
        /// The using block unsubscribes the instance from the scanner once Start completes or
        /// throws.
        /// </summary>
        public static async Task EnsureInterfaceIsConnected(ICanInterfaceInfo interfaceInfo, Communicator communicator, InterfaceScanner interfaceScanner, IEnumerable<InterfaceReconnectDeviceInfo> units, ProgramType desiredProgramType)
        {
            using (var instance = new InterfaceReconnectHelper(interfaceInfo, communicator, interfaceScanner, units, desiredProgramType))
            {
                await instance.Start();
            }
        }

        public static async Task EnsureInterfaceIsConnected(ICanInterfaceInfo interfaceInfo, Communicator communicator, InterfaceScanner interfaceScanner)
        {
            using (var instance = new InterfaceReconnectHelper(interfaceInfo, communicator, interfaceScanner))
            {
                await instance.Start();
            }
        }

        /// <summary>
        /// This constructor sets _isFirmwareUpgrade to false and leaves _units null, so Start must
        /// not take the firmware path for an instance built this way.
        /// </summary>
        private InterfaceReconnectHelper(ICanInterfaceInfo interfaceInfo, Communicator communicator, InterfaceScanner interfaceScanner)
        {
            _interfaceInfo = interfaceInfo;
            _communicator = communicator;
            _interfaceScanner = interfaceScanner;
            _isFirmwareUpgrade = false;
            _interfaceScanner.InterfacesChanged += OnInterfacesChanged;
        }

        private InterfaceReconnectHelper(ICanInterfaceInfo interfaceInfo, Communicator communicator, InterfaceScanner interfaceScanner, IEnumerable<InterfaceReconnectDeviceInfo> units, ProgramType desiredProgramType)
        {
            _interfaceInfo = interfaceInfo;
            _communicator = communicator;
            _interfaceScanner = interfaceScanner;
            _units = units;
            _desiredProgramType = desiredProgramType;
            _interfaceScanner.InterfacesChanged += OnInterfacesChanged;
        }

        public async Task Start()
        {
            if (_isFirmwareUpgrade)
            {
                await ReconnectForFirwareUpgrade();
            }
            else
            {
                await ReconnectForConfigLoading();
            }
        }

        private async Task ReconnectForFirwareUpgrade()
        {
            // Only reconnect if we expect a disconnect
            if (_units.Any(u => InterfaceWillDisconnect(_interfaceInfo, u.ProductCode, u.CurrentProgram, _desiredProgramType)))
            {
                _communicator.DisconnecExpected();
                _logger?.LogInformation("Begin wait for disconnect");
                await EnsureInterfaceDisconnect(TimeSpan.FromSeconds(_timeoutSeconds));
                _logger?.LogInformation("Done wait for disconnect");

                _logger?.LogInformation("Begin wait for Connect");
                var disconnectSuccess = await EnsureInterfaceReconnect();

                if (!disconnectSuccess)
                {
                    _logger?.LogInformation("Done wait for Connect");
                    throw new InterfaceReconnectException("Interface reconnection timeout");
                }

                _logger?.LogInformation("Done wait for Connect");
                _logger?.LogInformation("Interface {InterfaceDescription} connected", _interfaceInfo.Description);
            }
        }

        private async Task ReconnectForConfigLoading()
        {
            //only reconnect for interfaces with a chance of forcing reconnect
            if (_interfaceInfo is HidInterfaceInfo || _interfaceInfo is ComInterfaceInfo)
            {
                _communicator.DisconnecExpected();
                // The config path allows a shorter five-second window for the disconnect.
                await EnsureInterfaceDisconnect(TimeSpan.FromSeconds(5));
                await EnsureInterfaceReconnect();
            }
        }

        private void EnsureInterfaceHasStatusOnline()
        {
            if (!_communicator.IsStarted)
            {
                _communicator.Start();
            }
        }

        /// <summary>
        /// The flag is set before the reset and the wait so that a matching removal event can
        /// signal the event. Reset clears any earlier Set, so a leftover signal cannot end this
        /// wait at once. The flag is cleared afterwards so that later removals are ignored.
        /// </summary>
        public async Task<bool> EnsureInterfaceDisconnect(TimeSpan timeout)
        {
            _logger?.LogInformation("Will wait for Interface " + _interfaceInfo.Description + " to disconnect or timeout");
            _waitForDisconnect = true;
            _resetEvent.Reset();
            var success = await WaitHandleAsyncFactory.FromWaitHandle(_resetEvent, timeout);
            _waitForDisconnect = false;
            return success;
        }

        public async Task<bool> EnsureInterfaceReconnect()
        {
            _logger?.LogInformation("Will wait for Interface {interfaceDescription} to connect", _interfaceInfo.Description);
            //first see if device is already connected
            if (_interfaceScanner.Interfaces.Any(c => c.Id == _interfaceInfo.Id))
            {
                _logger?.LogInformation("Interface {interfaceDescription} already connected", _interfaceInfo.Description);
                if (!_communicator.IsStarted)
                {
                    _logger?.LogInformation("Interface {interfaceDescription} was not started, will try to start it", _interfaceInfo.Description);
                    _communicator.Start();
                }
                return true;
            }
            _waitForConnect = true;
            _resetEvent.Reset();
            // After the 30-second wait, the communicator is started if needed whether or not the
            // wait succeeded; the wait result alone is returned.
            var success = await WaitHandleAsyncFactory.FromWaitHandle(_resetEvent, TimeSpan.FromSeconds(30));
            EnsureInterfaceHasStatusOnline();
            _waitForConnect = false;
            return success;
        }

        /// <summary>
        /// Removing the handler stops the scanner from calling into this instance after it is no
        /// longer in use.
        /// </summary>
        public void Dispose()
        {
            if (_communicator != null)
            {
                _interfaceScanner.InterfacesChanged -= OnInterfacesChanged;
            }
        }


        /// <summary>
        /// Matching is by Id only. On a matching addition, the communicator is switched to the
        /// newly reported interface object before it is started and the waiter is released; the
        /// return then skips the removal check. A matching removal only releases the waiter.
        /// </summary>
        private void OnInterfacesChanged(ICanInterfaceInfo canInterfaceInfo, InterfacesChangedAction action)
        {
            _logger?.LogInformation("Interface change detected. Action {action}, Interface: {interfaceDescription}", action, canInterfaceInfo?.Description);
            if (_waitForConnect && action == InterfacesChangedAction.Added)
            {
                if (canInterfaceInfo.Id == _interfaceInfo.Id)
                {
                    _logger?.LogInformation("Interface {interfaceDescription} found.", canInterfaceInfo.Description);
                    _communicator.SetCurrentInterface(canInterfaceInfo);
                    _communicator.Start();
                    _resetEvent.Set();
                    return;
                }
            }
            if (_waitForDisconnect && action == InterfacesChangedAction.Removed)
            {
                if (canInterfaceInfo.Id == _interfaceInfo.Id)
                {
                    _logger?.LogInformation("Interface {interfaceDescription} disconnected", canInterfaceInfo.Description);
                    _resetEvent.Set();
                }
            }
        }
    }
}
