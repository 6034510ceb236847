/*
 * Heading reference: true or magnetic, with 2 error and 3 null.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Navigation
{
    public enum HeadingSensorReference : int
    {
        True = 0,
        Magnetic = 1,
        Error = 2,
        Null = 3
    }
}
