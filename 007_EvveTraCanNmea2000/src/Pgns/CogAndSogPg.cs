/*
 * Maps the COG and SOG parameter group between typed properties and its eight-byte CAN payload.
 * GetData packs the properties into bytes, SetData unpacks a received payload back into them, and
 * GetKeyValues renders them as text. Course and speed are kept as raw 16-bit counts with no unit
 * scaling. The field-number accessors are not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Navigation;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.CogAndSog)]
    public class CogAndSogPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority => Priority.Priority2;

        public override Boolean IsSingleFrame => true;

        public byte SequenceId { get; set; }

        public CogReference CogReference { get; set; }

        public byte NmeaReserved { get; set; }

        public UInt16 CourseOverGround { get; set; }

        public UInt16 SpeedOverGround { get; set; }

        /// <summary>
        /// Byte 1 keeps the top six bits of NmeaReserved and puts CogReference in the low two bits,
        /// so NmeaReserved 0xFF with CogReference 1 becomes 0xFC | 0x01 = 0xFD. Course and speed go
        /// low byte first, so 0x1234 is written as 0x34, 0x12, and the last two bytes are fixed at
        /// 0xFF.
        /// </summary>
        public override byte[] GetData() => new byte[]
        {
            SequenceId,
            (byte) ((byte) (NmeaReserved & 0xfc) | ((byte) CogReference & 0x3)),
            (byte) CourseOverGround,
            (byte) (CourseOverGround >> 8),
            (byte) SpeedOverGround,
            (byte) (SpeedOverGround >> 8),
            0xFF,0xFF
        };

        /// <summary>
        /// Needs at least six bytes; the 16-bit values are rebuilt low byte first, mirroring
        /// GetData.
        /// </summary>
        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            CogReference = (CogReference) (data[1] & 0x3);

            CourseOverGround = (UInt16) ((data[3] << 8)|data[2]);
            SpeedOverGround = (UInt16) ((data[5] << 8)|data[4]);
        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(SequenceId), $"{SequenceId}"},
            {nameof(CogReference), $"{CogReference}"},
            {nameof(NmeaReserved), $"{NmeaReserved}"},
            {nameof(CourseOverGround), $"{CourseOverGround}"},
            {nameof(SpeedOverGround), $"{SpeedOverGround}"},
            {nameof(NmeaReserved), $"{NmeaReserved}"}
        };

        public override string GetName() => "COG And SOG";
    }
}
