/*
 * Asynchronous contract to reconnect for a product code, given the upgrade state collection and
 * the desired program type.
 */
using System.Threading.Tasks;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Switching.Services.Firmware
{
    public interface IInterfaceReconnector
    {
        Task Reconnect(byte productCode,FirmwareUpgradeStateCollection states, ProgramType desiredProgramType);
    }
}
