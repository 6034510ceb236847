/*
 * Shuffle mode off, play queue or all; 15 asks to leave it unchanged.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum ShuffleStatus : int
    {
        Off = 0,
        PlayQueue = 1,
        All = 2,
        DoNotChange = 15
    }
}
