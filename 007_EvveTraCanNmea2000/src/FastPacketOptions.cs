/*
 * Holds the fast-packet mode that UseFastPacket copies onto its transport handler.
 */
namespace EvveTra.Can.Nmea2000
{
    public class FastPacketOptions
    {
        public FastPacketMode FastPacketMode { get; set; }
    }
}
