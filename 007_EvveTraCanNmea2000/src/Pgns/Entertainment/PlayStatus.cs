/*
 * Int-backed playback states: 0 to 2 play, pause and stop, 3 to 10 fast-forward and rewind speeds,
 * 11 to 20 skip, jog, seek, scan and tune moves, and 21 to 24 slow-motion rates.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum PlayStatus : int
    {
        Play = 0,
        Pause = 1,
        Stop = 2,
        FF1x = 3,
        FF2x = 4,
        FF3x = 5,
        FF4x = 6,
        RW1x = 7,
        RW2x = 8,
        RW3x = 9,
        RW4x = 10,
        SkipAhead = 11,
        SkipBack = 12,
        JogAhead = 13,
        JogBack = 14,
        SeekUp = 15,
        SeekDown = 16,
        ScanUp = 17,
        ScanDown = 18,
        TuneUp = 19,
        TuneDown = 20,
        SlowMotionZeroPoint75x = 21,
        SlowMotionZeroPoint5x = 22,
        SlowMotionZeroPoint25x = 23,
        SlowMotionZeroPoint125x = 24,

        /// <summary>
        /// As in the source type list, 253 to 255 are kept for reserved, error and not-available
        /// values.
        /// </summary>
        Reserved = 253,
        Error = 254,
        NotAvailable = 255
    }
}
