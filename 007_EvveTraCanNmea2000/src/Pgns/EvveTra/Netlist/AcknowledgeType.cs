/*
 * Byte reply kind for netlist transfers: 1 acknowledges, 2 refuses.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Netlist
{
    public enum AcknowledgeType : byte
    {
        Acknowledge = 1,
        NegativeAcknowledge = 2,
    }
}
