/*
 * Gives the three AC power/current phase parameter groups one shared 8-byte encoding; the
 * subclasses differ only in PGN value and display name. The payload is a sequence id, a connection
 * number, a little-endian 16-bit RMS current at 0.1 A resolution and a little-endian signed 32-bit
 * power. GetData and SetData use the same byte positions, so an 8-byte message decodes and
 * re-encodes to the same bytes. IsSingleFrame is true, as the factory also reports for
 * 127744-127746.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    public abstract class AcPowerCurrentPgBase : J1939ParameterGroupBase
    {
        public byte SequenceId { get; set; }
        public byte ConnectionNumber { get; set; }

        private ushort _acRmsCurrent;
        public float AcRmsCurrent
        {
            // Raw 125 reads as 12.5 A; the setter divides by 0.1 and truncates into the ushort.
            get => (float)(_acRmsCurrent * 0.1);
            set => _acRmsCurrent = (ushort)(value / 0.1);
        }

        /// <summary>
        /// Signed 32-bit, carried as four little-endian bytes, so negative values round-trip
        /// through the sign bit.
        /// </summary>
        public int Power { get; set; }

        public override bool IsSingleFrame { get; } = true;
        public override Priority DefaultPriority { get; } = Priority.Lower;

        public override byte[] GetData()
        {
            // Byte order is set by explicit shifts: the header is at 0-1, the current at 2-3 and
            // the power at 4-7.
            return new[]
                       {
                SequenceId, 
                ConnectionNumber,
                (byte)(_acRmsCurrent),(byte)(_acRmsCurrent>>8), 
                (byte)Power, (byte)(Power>>8), (byte)(Power>>16), (byte)(Power>>24)
            };
        }

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            ConnectionNumber = data[1];
            _acRmsCurrent = (ushort)(data[3] << 8 | data[2]);
            // Assembling in int keeps the top bit of byte 7 as the sign, so bytes FF FF FF FF give
            // -1 W.
            Power = data[7] << 24 | data[6] << 16 | data[5] << 8 | data[4];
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
                {"AcRmsCurrent", $"{AcRmsCurrent}A"},
                {"Power", $"{Power}W"},

            };
        }
    }

    /// <summary>
    /// Each phase subclass supplies only its PGN through the attribute and a name; the payload
    /// rules come from the base.
    /// </summary>
    [ParameterGroup(PgnValue)]
    public class AcPowerCurrentPhaseAPg : AcPowerCurrentPgBase
    {
        public const int PgnValue = 127744;

        public override string GetName()
        {
            return "Ac Power / Current Phase A";
        }
    }

    [ParameterGroup(PgnValue)]
    public class AcPowerCurrentPhaseBPg : AcPowerCurrentPgBase
    {
        public const int PgnValue = 127745;

        public override string GetName()
        {
            return "Ac Power / Current Phase B";
        }
    }

    [ParameterGroup(PgnValue)]
    public class AcPowerCurrentPhaseCPg : AcPowerCurrentPgBase
    {
        public const int PgnValue = 127746;

        public override string GetName()
        {
            return "Ac Power / Current Phase C";
        }
    }
}
