/*
 * Single-member byte enum whose only value, 255, is named as the reserved default.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum Reserved : byte
    {
        ReservedDefault = 255
    }
}
