/*
 * Encodes vessel heading as a sequence id, three 16-bit raw angles in units of 0.0001 radians, and
 * a final byte whose low two bits hold the heading reference. The properties convert the raw
 * angles to degrees. Deviation and Variation are exposed as whole degrees only.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Navigation;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(127250)]
    public class VesselHeadingPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Raw values in 0.0001 radian units; only the low 16 bits of each go on the wire.
        /// </summary>
        private int _headingSensorReading;
        private int _deviation;
        private int _variation;
        public byte SequenceId { get; set; }
        public double HeadingSensorReading
        {
            get { return _headingSensorReading*0.0001*(180/Math.PI); }
            // For example, 90° gives π/2 × 10000 ≈ 15707.96, which is stored as 15708 and reads
            // back as about 90.0002°.
            set { _headingSensorReading = Convert.ToInt32(value*(Math.PI/180)*10000); }
        }

        /// <summary>
        /// Rounded to whole degrees on get. For example, raw 500 is 2.86°, which becomes 3.
        /// </summary>
        public int Deviation
        {
            get { return Convert.ToInt32(_deviation*0.0001*(180/Math.PI)); }
            set { _deviation = Convert.ToInt32(value*(Math.PI/180)*10000); }
        }

        public int Variation
        {
            get { return Convert.ToInt32(_variation*0.0001*(180/Math.PI)); }
            set { _variation = Convert.ToInt32(value*(Math.PI/180)*10000); }
        }

        public HeadingSensorReference HeadingSensorReference { get; set; }
        public byte NmeaReserved { get; set; }

        public override Priority DefaultPriority { get; } = Priority.InformationRequestWithAck;

        public override bool IsSingleFrame { get; } = true;

        public override byte[] GetData()
        {
            return new[]
            {
                SequenceId,
                (byte) _headingSensorReading,
                (byte) (_headingSensorReading >> 8),
                (byte) _deviation,
                (byte) (_deviation >> 8),
                (byte) _variation,
                (byte) (_variation >> 8),
                (byte) ((NmeaReserved & 0xFC) | ((byte) HeadingSensorReference & 0x03))
            };
        }

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            // Heading is read unsigned (0–65535), while deviation and variation are sign-extended
            // through short. For example, 0x0C, 0xFE gives -500, which is -2.86° and reads as -3.
            _headingSensorReading = (data[2] << 8) | data[1];
            _deviation = (short) ((data[4] << 8) | data[3]);
            _variation = (short) ((data[6] << 8) | data[5]);
            HeadingSensorReference = (HeadingSensorReference) (data[7] & 0x03);
            // The reserved bits are reset to 0xFC whatever the received byte held.
            NmeaReserved = 0xFC;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {nameof(SequenceId), $"{SequenceId}"},
                {nameof(HeadingSensorReading), $"{HeadingSensorReading}"},
                {nameof(Deviation), $"{Deviation}"},
                {nameof(Variation), $"{Variation}"},
                {nameof(HeadingSensorReference), $"{HeadingSensorReference}"},
                {nameof(NmeaReserved), $"{NmeaReserved}"},
            };
        }

        public override string GetName()
        {
            return "Vessel Heading";
        }
    }
}
