/*
 * Adds the fast-packet mode to the J1939 compatibility options for the NMEA 2000 setup.
 */
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000
{
    public class N2kCompabilityCommunicatorOptions : J1939CompabilityCommunicatorOptions
    {
        public FastPacketMode FastPacketMode { get; set; }
    }
}
