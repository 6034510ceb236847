/*
 * Charger role: standalone, primary, secondary or echo; 14 error, 15 not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum ChargeMode : int
    {
        Standalone = 0,
        Primary = 1,
        Secondary = 2,
        Echo = 3,
        Error = 14,
        DataNotAvailable = 15
    }
}
