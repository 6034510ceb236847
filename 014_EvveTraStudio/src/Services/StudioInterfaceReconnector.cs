using System.Linq;
using System.Threading.Tasks;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Communication;
using EvveTra.Communication.Ports;
using EvveTra.Communication.Services;
using EvveTra.Switching.Services.Firmware;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The firmware upgrader's reconnector: when the units being upgraded switch program, the
    /// Studio's own interface may drop off the bus with them; this waits until it is back and
    /// online again (InterfaceReconnectHelper decides by adapter and product code).
    /// </summary>
    public class StudioInterfaceReconnector : IInterfaceReconnector
    {
        private readonly Communicator _communicator;
        private readonly InterfaceScanner _interfaceScanner;

        public StudioInterfaceReconnector(Communicator communicator, InterfaceScanner interfaceScanner)
        {
            _communicator = communicator;
            _interfaceScanner = interfaceScanner;
        }

        public Task Reconnect(byte productCode, FirmwareUpgradeStateCollection states, ProgramType desiredProgramType)
        {
            var units = states.GetActiveStates()
                .Select(s => new InterfaceReconnectDeviceInfo { ProductCode = productCode, CurrentProgram = s.LastReceivedProgramType })
                .ToList();

            return InterfaceReconnectHelper.EnsureInterfaceIsConnected(_communicator.CurrentInterface, _communicator, _interfaceScanner, units, desiredProgramType);
        }
    }
}
