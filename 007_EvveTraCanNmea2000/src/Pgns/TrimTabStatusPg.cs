/*
 * Encodes trim tab status as two signed trim tab bytes followed by six bytes of reserved filler,
 * eight bytes in all. GetData and SetData use the same little-endian layout.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(130576)]
    public class TrimTabStatusPg : J1939ParameterGroupBase
    {
        public sbyte PortTrimTab { get; set; }
        public sbyte StarboardTrimTab { get; set; }

        /// <summary>
        /// The default fills only the lower four reserved bytes with 0xFF; bytes &gt;&gt;32 and
        /// &gt;&gt;40 are zero, so frame bytes 6 and 7 become 0x00.
        /// </summary>
        public long NmeaReserved { get; set; } = 0xFFFFFFFF;

        public override Priority DefaultPriority { get; } = Priority.InformationRequestWithAck;

        public override bool IsSingleFrame { get; } = true;

        public override byte[] GetData()
        {
            return new[]
            {
                unchecked((byte) PortTrimTab), unchecked((byte) StarboardTrimTab), (byte) NmeaReserved,
                (byte) (NmeaReserved >> 8), (byte) (NmeaReserved >> 16), (byte) (NmeaReserved >> 24),
                (byte) (NmeaReserved >> 32), (byte) (NmeaReserved >> 40)
            };
        }

        public override void SetData(byte[] data)
        {
            PortTrimTab = unchecked((sbyte) data[0]);
            StarboardTrimTab = unchecked((sbyte) data[1]);
            // The upper bytes are cast to long first, because an int shift count is masked to five
            // bits and data[5] << 24 as an int could turn negative.
            NmeaReserved = ((long) data[7] << 40) | ((long) data[6] << 32) | ((long) data[5] << 24) | (data[4] << 16) | (data[3] << 8) | data[2];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {nameof(PortTrimTab), $"{PortTrimTab}"},
                {nameof(StarboardTrimTab), $"{StarboardTrimTab}"},
                {nameof(NmeaReserved), $"{NmeaReserved}"}
            };
        }

        public override string GetName()
        {
            return "Trim Tab Status";
        }
    }
}
