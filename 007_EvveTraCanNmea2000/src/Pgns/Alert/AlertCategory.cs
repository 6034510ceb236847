/*
 * Alert category codes; 13 to 15 mark reserved, out-of-range and unavailable data.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
    public enum AlertCategory
    {
        Navigational = 0,
        Technical = 1,
        Reserved = 13,
        DataOutOfRange = 14,
        DataNotAvailiable = 15,
    }
}
