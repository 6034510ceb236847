/*
 * Gives the three AC voltage/frequency phase parameter groups one shared encoding; the subclasses
 * differ only in PGN value and display name. The payload is ten bytes: a sequence id, a connection
 * number, a little-endian 16-bit RMS voltage at 0.01 V, a little-endian 16-bit frequency at 0.1 Hz
 * and a little-endian signed 32-bit power. SetData reads the same positions that GetData writes,
 * so its input must hold at least ten bytes.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    public abstract class AcVoltageFrequencyPgBase : J1939ParameterGroupBase
    {
        public byte SequenceId { get; set; }
        public byte ConnectionNumber { get; set; }
        private ushort _acRmsVoltage;
        private ushort _acFrequency;
        /// <summary>
        /// Raw 23000 reads as 230 V. The setter divides by 0.01 and truncates into the ushort, so
        /// the largest raw value, 65535, stands for 655.35 V.
        /// </summary>
        public double AcRmsVoltage
        {
            get => _acRmsVoltage * 0.01;
            set => _acRmsVoltage = (ushort)(value / 0.01);
        }

        /// <summary>
        /// Resolution 0.1 Hz, so raw 500 reads as 50 Hz.
        /// </summary>
        public double AcFrequency
        {
            get => _acFrequency * 0.1;
            set => _acFrequency = (ushort)(value / 0.1);
        }

        /// <summary>
        /// Signed 32-bit, at offsets 6-9 in little-endian order.
        /// </summary>
        public int Power { get; set; }

        /// <summary>
        /// Reports multi frame because GetData returns 10 bytes.
        /// </summary>
        public override bool IsSingleFrame { get; } = false;
        public override Priority DefaultPriority { get; } = Priority.Lower;

        public override byte[] GetData()
        {
            // Bytes are placed by shifts, so the output order does not depend on host endianness,
            // unlike the BitConverter-based AcLine encoding.
            return new[]
                       {
                SequenceId, 
                ConnectionNumber,
                (byte) _acRmsVoltage,(byte) (_acRmsVoltage>>8), 
                (byte) _acFrequency,(byte) (_acFrequency>>8), 
                (byte) Power, (byte) (Power>>8), (byte) (Power>>16), (byte) (Power>>24)
            };
        }

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            ConnectionNumber = data[1];
            _acRmsVoltage = (ushort)(data[3] << 8 | data[2]);
            _acFrequency = (ushort)(data[5] << 8 | data[4]);
            // The expression reads data[9], so a shorter buffer throws here. Fields assigned on
            // earlier lines have already taken their new values by then.
            Power = data[9] << 24 | data[8] << 16 | data[7] << 8 | data[6];
        }

        public override int GetFieldSize(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new NotImplementedException();
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"SequenceId", $"{SequenceId}"},
                {"ConnectionNumber", $"{ConnectionNumber}"},
                {"AcRmsVoltage", $"{AcRmsVoltage}V"},
                {"AcFrequency", $"{AcFrequency}Hz"},
                {"Power", $"{Power}W"},

            };
        }
    }

    /// <summary>
    /// The phase A, B and C subclasses bind PGNs 127747, 127748 and 127749 and supply their names.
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
