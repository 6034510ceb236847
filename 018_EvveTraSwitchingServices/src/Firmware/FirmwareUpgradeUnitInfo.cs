/*
 * NMEA address and EvveTra ID of a unit being upgraded; FirmwareUpgradeState reads both through
 * it.
 */
namespace EvveTra.Switching.Services.Firmware;

public class FirmwareUpgradeUnitInfo
{
    public int NmeaAddress { get; set; }

    public byte EvveTraId { get; set; }
}
