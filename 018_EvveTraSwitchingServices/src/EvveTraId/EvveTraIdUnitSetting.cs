/*
 * Target for one unit: its serial, type, new bus ID and the NMEA address used for its requests.
 */
namespace EvveTra.Switching.Services.EvveTraId;

public class EvveTraIdUnitSetting
{
    public uint SerialNumber { get; set; }

    public byte TypeId { get; set; }

    public byte EvveTraId { get; set; }

    public byte NmeaAddress { get; set; }
}
