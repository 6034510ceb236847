/*
 * Byte unit type: DC module, 1, or membrane panel, 2.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.UnitControl
{
    public enum UnitTypeCode : byte
    {
        DcModule = 0x01,
        MembranePanel =0x02
    }
}
