/*
 * Holds the master's NMEA address and id, a service id defaulting to 254, and a netlist checksum.
 */
namespace EvveTra.Switching.Services.NetList
{
    public class NetListLoaderParameters
    {
        public byte MasterNmeaAddress { get; set; }
        public byte MasterEvveTraId { get; set; }
        public byte ServiceEvveTraId { get; set; } = 254;
        public uint NetListChecksum { get; set; }

    }
}
