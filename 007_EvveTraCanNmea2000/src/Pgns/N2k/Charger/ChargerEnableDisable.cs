/*
 * Charger enable state: off, on, error or unavailable, coded 0 to 3.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum ChargerEnableDisable : int
    {
        Off = 0,
        On = 1,
        Error = 2,
        Unavailable = 3
    }
}
