/*
 * Whether equalization is pending: off, on, error or unavailable.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum EqualizationPending : int
    {
        Off = 0,
        On = 1,
        Error = 2,
        Unavailable = 3
    }
}
