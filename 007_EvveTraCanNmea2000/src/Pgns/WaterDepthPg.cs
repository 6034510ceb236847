/*
 * Converts the water depth parameter group between properties and an eight-byte payload. The
 * payload holds a sequence byte, the depth as 32 bits, the offset as 16 bits and one byte of
 * maximum range, all little-endian raw values with no unit scaling. The field-number accessors are
 * not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.WaterDepth)]
    public class WaterDepthPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority { get; } = Priority.Priority3;

        public override bool IsSingleFrame { get; } = true;

        public byte SequenceId { get; set; }

        public uint WaterDepthTransducer { get; set; }

        public int Offset { get; set; }

        public byte MaximumDepthRange { get; set; }

        /// <summary>
        /// Only the low 16 bits of Offset are written. A depth of 0x00012345 goes out as 0x45,
        /// 0x23, 0x01, 0x00.
        /// </summary>
        public override byte[] GetData() => new[]
        {
            SequenceId,
            (byte)WaterDepthTransducer,
            (byte)(WaterDepthTransducer >> 8),
            (byte)(WaterDepthTransducer >> 16),
            (byte)(WaterDepthTransducer >> 24),
            (byte)Offset,
            (byte)(Offset >> 8),
            MaximumDepthRange
        };

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];

            WaterDepthTransducer = (uint)((data[4]<<24) | (data[3] << 16)|(data[2] << 8) | data[1]);
            // Offset is rebuilt as an unsigned 16-bit value, so it decodes between 0 and 65535.
            Offset = (ushort) ((data[6] << 8) | data[5]);
            MaximumDepthRange = data[7];
        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(SequenceId), $"{SequenceId}"},
            {nameof(WaterDepthTransducer), $"{WaterDepthTransducer}"},
            {nameof(Offset), $"{Offset}"},
            {nameof(MaximumDepthRange), $"{MaximumDepthRange}"}
        };

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override string GetName() => "Water Depth";
    }
}
