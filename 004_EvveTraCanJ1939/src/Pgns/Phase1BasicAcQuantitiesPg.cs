/*
 * Maps the Phase 1 basic AC quantities group (PGN 65014) to four 16-bit values packed low byte
 * first into 8 bytes. The voltage and current properties hold the raw wire values. Frequency is
 * stored raw in a private field and exposed through a property scaled by 0.1. The numbered-field
 * accessors are not implemented and throw.
 */
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939.Pgns
{
    //J1939-71:2011
    //PGN 65014, 0xFDD6
    //Transmission repetition rate: 1 s
    //Data length: 8 bytes
    //Extended Data Page: 0
    //Data Page: 0
    //PDU Format: 253
    //PDU Specific: 214
    //Default Priority: 6
    //Parameter Group Number: 65014 (0xFDD6)
    //SPN Position SPN Len (bits) Description
    //1.1 96 16 Ac Rms Voltage Line To Line
    //3.1 112 16 Ac Rms Voltage
    //5.1 128 16 Ac Rms Frequency
    //7.1 144 16 Ac Rms Ampere
    [ParameterGroup(65014)]
    public class Phase1BasicAcQuantitiesPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority { get; } = Priority.Lowest;
        public override bool IsSingleFrame { get; } = true;

        public ushort AcRmsVoltageLineToLine { get; set; }
        public ushort AcRmsVoltage { get; set; }

        /// <summary>
        /// Holds the raw value exactly as sent, so GetData and SetData round-trip it unchanged.
        /// </summary>
        private ushort _acRmsFrequency;
        public ushort AcRmsFrequency
        {
            // Example: raw 505 gives 50.5, which the ushort cast truncates to 50; raw 500 gives
            // 50.
            get => (ushort)(_acRmsFrequency * 0.1);
            // The inverse scaling: 50 becomes a raw value of about 500 before the cast to ushort.
            set => _acRmsFrequency = (ushort)(value / 0.1);
        }

        public ushort AcRmsAmpere { get; set; }


        public override byte[] GetData()
        {
            // Example: AcRmsVoltage 230 (0x00E6) is written to bytes 2-3 as 0xE6, 0x00.
            return new byte[]
            {
                (byte)AcRmsVoltageLineToLine,
                (byte)(AcRmsVoltageLineToLine >> 8),
                (byte)AcRmsVoltage,
                (byte)(AcRmsVoltage >> 8),
                (byte)(_acRmsFrequency),
                (byte)(_acRmsFrequency >> 8),
                (byte)AcRmsAmpere,
                (byte)(AcRmsAmpere >> 8)
            };
        }

        public override void SetData(byte[] data)
        {
            // Needs at least 8 bytes; each pair is read low byte first.
            AcRmsVoltageLineToLine = (ushort)((data[1] << 8) | data[0]);
            AcRmsVoltage = (ushort)((data[3] << 8) | data[2]);
            _acRmsFrequency = (ushort)((data[5] << 8) | data[4]);
            AcRmsAmpere = (ushort)((data[7] << 8) | data[6]);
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
            var keyValues = new KeyValueCollection();
            keyValues.Add("AcRmsVoltageLineToLine", $"{AcRmsVoltageLineToLine}V");
            keyValues.Add("AcRmsVoltage", $"{AcRmsVoltage}V");
            // Uses the scaled property, so the text shows whole hertz rather than the raw tenths.
            keyValues.Add("AcRmsFrequency", $"{AcRmsFrequency}Hz");
            keyValues.Add("AcRmsAmpere", $"{AcRmsAmpere}A");
            return keyValues;
        }

        public override string GetName() => "Phase 1 AC Basic Quatities";
    }
}
