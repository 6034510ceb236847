/*
 * Holds one decoded fast-packet frame: its counters, the declared total length (read from first
 * frames only) and its payload.
 */
namespace EvveTra.Can.Nmea2000
{
    public class FastPacketInfo
    {
        public bool IsFirstPacket { get; set; }

        public byte SequenceCounter { get; set; }

        public byte FrameCounter { get; set; }

        public byte ExpectedTotalByteCount { get; set; }

        public byte[] Data { get; set; }
    }
}
