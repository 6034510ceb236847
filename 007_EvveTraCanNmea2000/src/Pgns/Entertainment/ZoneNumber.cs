/*
 * Byte zone selector where 0 addresses all zones and 1 to 3 address a single zone.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum ZoneNumber : byte
    {
        AllZones = 0,
        Zone1 = 1,
        Zone2 = 2,
        Zone3 = 3
    }
}
