/*
 * Repeat mode off, one or all; 15 asks to leave it unchanged.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum RepeatStatus : int
    {
        Off = 0,
        One = 1,
        All = 2,
        DoNotChange = 15
    }
}
