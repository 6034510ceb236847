/*
 * Int-backed charger operating states 0 to 9, from not charging through charge stages to disabled
 * and fault, with 14 for error and 15 for data not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum OperatingState : int
    {
        NotCharging = 0,
        Bulk = 1,
        Absorption = 2,
        Overcharge = 3,
        Equalize = 4,
        Float = 5,
        NoFloat = 6,
        ConstantVI = 7,
        Disabled = 8,
        Fault = 9,
        Error = 14,
        DataNotAvailable = 15
    }
}
