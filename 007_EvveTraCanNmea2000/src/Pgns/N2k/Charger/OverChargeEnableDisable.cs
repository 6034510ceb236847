/*
 * Overcharge command: off, on, reserved, or 3 for no action.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum OverChargeEnableDisable : int
    {
        Off = 0,
        On = 1,
        Reserved = 2,
        NoAction = 3
    }
}
