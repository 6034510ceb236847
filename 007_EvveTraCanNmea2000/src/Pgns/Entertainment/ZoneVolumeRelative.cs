/*
 * Byte step direction for a zone volume change: up or down, plus reserved and unavailable.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum ZoneVolumeRelative : byte
    {
        VolumeUp = 0,
        VolumeDown = 1,
        Reserverd = 2,
        DataNotAvailable = 3
    }
}
