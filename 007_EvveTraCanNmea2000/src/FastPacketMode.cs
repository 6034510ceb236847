/*
 * Selects strict or loose expiry for incomplete fast-packet reassembly.
 */
namespace EvveTra.Can.Nmea2000
{
    public enum FastPacketMode
    {
        Strict,
        Loose
    }
}
