/*
 * Reference for the COG value: true or magnetic; 2 error, 15 null.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Navigation
{
    public enum CogReference : int
    {
        True = 0,
        Magnetic = 1,
        Error = 2,
        Null = 15
    }
}
