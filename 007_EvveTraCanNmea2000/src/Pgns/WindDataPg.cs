/*
 * Converts the wind data parameter group between properties and an eight-byte payload. The payload
 * holds raw speed and direction counts with no unit scaling, plus the wind reference and reserved
 * bits. The field-number accessors are not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Environmental;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.WindData)]
    public class WindDataPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority { get; } = Priority.Priority2;

        public override bool IsSingleFrame { get; } = true;

        public byte SequenceId { get; set; }

        public ushort WindSpeed { get; set; }

        public int WindDirection { get; set; }

        public WindReference WindReference { get; set; }

        /// <summary>
        /// Supplies the reserved bits for bytes 5–7: bits 3–7 of its low byte and all of its next
        /// two bytes.
        /// </summary>
        public uint NmeaReserved { get; set; } =0xFF;

        /// <summary>
        /// Byte 5 puts WindReference in the low three bits under the top five bits of NmeaReserved.
        /// With the default 0xFF and reference 2 it becomes 0xF8 | 0x02 = 0xFA, and bytes 6–7 come
        /// out as 0x00. Only the low 16 bits of WindDirection are sent.
        /// </summary>
        public override byte[] GetData() => new[]
        {
            SequenceId,
            (byte) WindSpeed,
            (byte) (WindSpeed >> 8),
            (byte) WindDirection,
            (byte) (WindDirection >> 8),
            (byte) (((byte) NmeaReserved & 0xF8) | ((byte) WindReference & 0x7)),
            (byte) (NmeaReserved >> 8),
            (byte) (NmeaReserved >> 16)
        };

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];

            WindSpeed = (ushort) ((data[2] << 8) | data[1]);
            // The decoded direction is unsigned, 0 to 65535, and the reserved bits are not read
            // back.
            WindDirection = (data[4] << 8) | data[3];
            WindReference = (WindReference) (data[5] & 0x7);
        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(SequenceId), $"{SequenceId}"},
            {nameof(WindSpeed), $"{WindSpeed}"},
            {nameof(WindDirection), $"{WindDirection}"},
            {nameof(WindReference), $"{WindReference}"},
            {nameof(NmeaReserved), $"{NmeaReserved}"}
        };

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override string GetName() => "Wind Data";
    }
}
