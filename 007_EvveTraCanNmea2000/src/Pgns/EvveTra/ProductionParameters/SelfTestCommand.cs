/*
 * Byte command code; 1 starts a self test and no other value is named.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.ProductionParameters
{
    public enum SelfTestCommand : byte
    {
        StartSelfTest = 0x01
    }
}
