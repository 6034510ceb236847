/*
 * Whether a connection is isolated, 0, or unisolated CAN, 1.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum IsolationType : int
    {
        Isolated = 0,
        UnisolatedCan = 1
    }
}
