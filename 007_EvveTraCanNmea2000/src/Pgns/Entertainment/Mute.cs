/*
 * Byte mute state: off, on, error, or data not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum Mute : byte
    {
        Off = 0,
        On = 1,
        Error = 2,
        DataNotAvailable = 3
    }
}
