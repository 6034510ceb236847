/*
 * Builds and parses an eight-byte, single-frame AC reading made of a sequence byte, a connection
 * byte and three 16-bit little-endian values. The three values are kept as raw counts of 0.1 and
 * exposed as doubles scaled by 0.1. GetData and SetData use the same byte positions in opposite
 * directions, so a value written by one reads back unchanged through the other. Three subclasses
 * share this layout and differ only in the group number given to the attribute and in the name
 * they return.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.Nmea2000.Pgns
{
    public abstract class AcVoltageFrequencyPgBase : J1939ParameterGroupBase
    {
        public byte SequenceId { get; set; }
        public byte ConnectionNumber { get; set; }
        private UInt16 _acRmsVoltageLineToNeutral;
        /// <summary>
        /// The backing field counts tenths: the getter multiplies by 0.1 and the setter divides by
        /// 0.1 and casts, which truncates any fraction toward zero. For example, 2300 counts read
        /// as 230.0. The two properties below use the same scale.
        /// </summary>
        public double AcRmsVoltageLineToNeutral { get => _acRmsVoltageLineToNeutral * 0.1; set => _acRmsVoltageLineToNeutral = (UInt16)(value / 0.1); }
        private UInt16 _acRmsVoltageLineToLine;
        public double AcRmsVoltageLineToLine { get => _acRmsVoltageLineToLine * 0.1; set => _acRmsVoltageLineToLine = (UInt16)(value / 0.1); }
        private UInt16 _acFrequency;
        public double AcFrequency { get => _acFrequency * 0.1; set => _acFrequency = (UInt16)(value / 0.1); }
        public override Priority DefaultPriority { get; } = Priority.Control6;
        public override bool IsSingleFrame { get; } = true;
        /// <summary>
        /// Eight bytes, matching IsSingleFrame: [0] sequence, [1] connection, then line-to-neutral,
        /// line-to-line and frequency at 2–3, 4–5 and 6–7, each with the low byte first.
        /// </summary>
        public override byte[] GetData()
        {
            return new[]
            {
                SequenceId, ConnectionNumber,
                (byte)_acRmsVoltageLineToNeutral, (byte)(_acRmsVoltageLineToNeutral >> 8),
                (byte)_acRmsVoltageLineToLine, (byte)(_acRmsVoltageLineToLine >> 8),
                (byte)_acFrequency, (byte)(_acFrequency >> 8)
            };
        }

        /// <summary>
        /// Needs at least eight bytes; a shorter array throws IndexOutOfRangeException at the first
        /// missing index. Each value is high byte shifted left 8, OR low byte. For example,
        /// data[2]=0xFC and data[3]=0x08 give 0x08FC = 2300, which reads as 230.0 V.
        /// </summary>
        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            ConnectionNumber = data[1];
            _acRmsVoltageLineToNeutral = (UInt16)((data[3] << 8) | data[2]);
            _acRmsVoltageLineToLine = (UInt16)((data[5] << 8) | data[4]);
            _acFrequency = (UInt16)((data[7] << 8) | data[6]);
        }

        public override int GetFieldSize(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Formats the scaled doubles rather than the raw counts, adding "V" to the voltages and
        /// "Hz" to the frequency.
        /// </summary>
        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                { nameof(SequenceId),                string.Format( "{0}", SequenceId ) },
                { nameof(ConnectionNumber),                string.Format( "{0}", ConnectionNumber ) },
                { nameof(AcRmsVoltageLineToNeutral),                string.Format( "{0}V", AcRmsVoltageLineToNeutral ) },
                { nameof(AcRmsVoltageLineToLine),                string.Format( "{0}V", AcRmsVoltageLineToLine ) },
                { nameof(AcFrequency),                string.Format( "{0}Hz", AcFrequency ) },
            };
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The attribute takes this class's own constant, so each phase class is registered under its
    /// own number while reusing the base encoding.
    /// </summary>
    [ParameterGroup(PgnValue)]
    public class AcVoltageFrequencyPhaseAPg : AcVoltageFrequencyPgBase
    {
        public const int PgnValue = 127747;

        public override string GetName()
        {
            return "AC Voltage / Frequency Phase A";
        }
    }

    [ParameterGroup(PgnValue)]
    public class AcVoltageFrequencyPhaseBPg : AcVoltageFrequencyPgBase
    {
        public const int PgnValue = 127748;
        public override string GetName()
        {
            return "AC Voltage / Frequency Phase B";
        }
    }

    [ParameterGroup(PgnValue)]
    public class AcVoltageFrequencyPhaseCPg : AcVoltageFrequencyPgBase
    {
        public const int PgnValue = 127749;
        public override string GetName()
        {
            return "AC Voltage / Frequency Phase C";
        }
    }
}
