/*
 * Converts the rudder parameter group between properties and an eight-byte payload. Angles are
 * exposed in degrees but kept as private signed 16-bit counts of 0.0001 radian, which the
 * properties, GetData and SetData share. The field-number accessors are not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.Rudder)]
    public class RudderPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Signed counts of 0.0001 rad, so the range is about ±3.2767 rad, roughly ±187.7°.
        /// </summary>
        private Int16 _position;
        private Int16 _angleOrder;

        public override Priority DefaultPriority { get; } = Priority.Priority2;

        public override bool IsSingleFrame { get; } = true;

        public byte RudderInstance { get; set; }

        public byte DirectionOrder { get; set; }

        public byte NmeaReserved { get; set; } = 0xFF;

        /*
         * Measurement field Precision 0.0001 Units 'rad'
         */

        public Double AngleOrder
        {
            get { return (_angleOrder * 0.0001 * (180 / Math.PI)); }
            // Degrees are turned into radians, multiplied by 10000 and truncated; 10° gives
            // 0.17453 rad and a count of 1745.
            set { _angleOrder = (Int16)((value * (Math.PI / 180)) * 10000); }
        }

        public Double Position
        {
            get { return (_position * 0.0001 * (180 / Math.PI)); }
            set { _position = (Int16)((value * (Math.PI / 180)) * 10000); }
        }

        /// <summary>
        /// Byte 1 keeps the top five bits of NmeaReserved with DirectionOrder in the low three, so
        /// the default 0xFF gives 0xF8 | DirectionOrder. A count of 1745 (0x06D1) goes out as 0xD1,
        /// 0x06, and the last two bytes are fixed at 0xFF.
        /// </summary>
        public override byte[] GetData() => new byte[]
        {
            RudderInstance,
            (byte) ((NmeaReserved & 0xF8) | (DirectionOrder & 0x07)),
            (byte) _angleOrder,
            (byte) (_angleOrder >> 8),
            (byte) _position,
            (byte) (_position >> 8),
            0xFF,
            0xFF
        };

        public override void SetData(byte[] data)
        {
            RudderInstance = data[0];
            DirectionOrder = (byte) (data[1] & 0x07);
            // The Int16 cast restores the sign, so bytes 0xFF, 0xFF decode to -1.
            _angleOrder = (Int16) ((data[3] << 8) | data[2]);
            _position = (Int16) ((data[5] << 8) | data[4]);
        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(RudderInstance), $"{RudderInstance}"},
            {nameof(DirectionOrder), $"{DirectionOrder}"},
            {nameof(NmeaReserved), $"{NmeaReserved}"},
            {nameof(AngleOrder), $"{AngleOrder}"},
            {nameof(Position), $"{Position}"},
        };

        public override string GetName() => "Rudder";
    }
}
