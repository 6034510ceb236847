using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Entertainment;

namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// Zone volume status, 8 bytes in one frame.
    /// </summary>
    [ParameterGroup(130582)]
    public class EntertainmentZoneVolumeStatusPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Gets or sets the zone number.
        /// </summary>
        /// <value>
        /// The zone number.
        /// </value>
        public ZoneNumber ZoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the zone volume absolute.
        /// </summary>
        /// <value>
        /// The zone volume absolute.
        /// </value>
        public byte ZoneVolumeAbsolute { get; set; }

        /// <summary>
        /// Gets or sets the zone volume relative.
        /// </summary>
        /// <value>
        /// The zone volume relative.
        /// </value>
        public ZoneVolumeRelative ZoneVolumeRelative { get; set; }

        /// <summary>
        /// Gets or sets the mute.
        /// </summary>
        /// <value>
        /// The mute.
        /// </value>
        public Mute Mute { get; set; }

        /// <summary>
        /// Should be 255.
        /// </summary>
        public byte Reserved { get; set; } = 0xFF;

        public override byte[] GetData()
        {
            // Byte 2 holds relative volume in bits 0-1, mute in bits 2-3, and Reserved in the
            // upper nibble. Reserved 0xFF becomes 0xF after the byte cast.
            return new byte[] { (byte) ZoneNumber, ZoneVolumeAbsolute,(byte)((Reserved<<4)| (((byte)Mute & 0x03)<<2) | ((byte)ZoneVolumeRelative & 0x03)),0,0,0,0,0 };
        }

        public override void SetData(byte[] data)
        {
            // Only the low two bits of the zone are kept, so zones above 3 read back as a smaller
            // number.
            ZoneNumber = (ZoneNumber)(byte)(data[0] & 0x03);
            ZoneVolumeAbsolute = data[1];
            ZoneVolumeRelative = (ZoneVolumeRelative)(byte)(data[2] & 0x3);
            Mute = (Mute)(byte)((data[2] >> 2) & 0x3);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"ZoneNumber", string.Format("{0}",ZoneNumber)},
                {"ZoneVolumeAbsolute", string.Format("{0}",ZoneVolumeAbsolute)},
                {"ZoneVolumeRelative", string.Format("{0}",ZoneVolumeRelative)},
                {"Mute", string.Format("{0}",Mute)},
            };
        }

        public override string GetName()
        {
            return "Entertainment: Zone Volume Status";
        }

        public override Priority DefaultPriority { get; } = Priority.InformationalProprietaryOrDefault;
        public override bool IsSingleFrame { get; } = true;
    }
}
