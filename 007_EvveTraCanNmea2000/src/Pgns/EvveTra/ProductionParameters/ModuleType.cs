/*
 * Byte module type code; only the DC module, 1, is defined.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.ProductionParameters
{
    public enum ModuleType : byte
    {
        DCModule = 0x01,
    }
}
