/*
 * Int-backed rating state: none, thumbs up, thumbs down, or reserved at 3.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum ThumbsUpDownStatus : int
    {
        None = 0,
        ThumbsUp = 1,
        ThumbsDown = 2,
        Reserved = 3
    }
}
