/*
 * Estimated battery temperature band without a sensor: cold, warm, hot; 14 and 15 invalid.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum EstimatedBatteryTempNoSensor : int
    {
        Cold = 0,
        Warm = 1,
        Hot = 2,
        Error = 14,
        DataNotAvailable = 15
    }
}
