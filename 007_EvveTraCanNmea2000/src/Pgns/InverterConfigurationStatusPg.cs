/*
 * Converts the inverter configuration status parameter group between properties and an eight-byte
 * payload. The payload holds three instance bytes and one byte packing enable state, mode and
 * load-sense state. It ends with the load-sense threshold and interval as raw little-endian 16-bit
 * values with no scaling. GetData and SetData use the same bit layout, and the field-number
 * accessors are not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Inverter;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.InverterConfigurationStatus)]
    public class InverterConfigurationStatusPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority => Priority.Priority6;

        public override Boolean IsSingleFrame { get; }

        public byte InverterInstance { get; set; }

        public byte AcInstance { get; set; }

        public byte DcInstance { get; set; }

        public InverterEnableDisable InverterEnableDisable { get; set; }

        public InverterMode InverterMode { get; set; }

        public LoadSenseEnableDisable LoadSenseEnableDisable { get; set; }

        public UInt16 LoadSensePowerThreshold { get; set; }

        public UInt16 LoadSenseInterval { get; set; }

        /// <summary>
        /// Byte 3 holds LoadSenseEnableDisable in bits 6–7, InverterMode in bits 2–5 and
        /// InverterEnableDisable in bits 0–1. Enable 1, mode 2 and load sense 1 give 0x40 | 0x08 |
        /// 0x01 = 0x49. Each value is masked to its width so an oversize value cannot corrupt its
        /// neighbours.
        /// </summary>
        public override byte[] GetData() => new[]
        {
            InverterInstance,
            AcInstance,
            DcInstance,
            (byte)((((byte) LoadSenseEnableDisable & 0x3) << 6) | (((byte) InverterMode & 0xf) << 2) | ((byte) InverterEnableDisable & 0x3)),
            (byte) LoadSensePowerThreshold,
            (byte)(LoadSensePowerThreshold >> 8),
            (byte) LoadSenseInterval,
            (byte)(LoadSenseInterval >> 8)
        };

        public override void SetData(byte[] data)
        {
            InverterInstance = data[0];
            AcInstance = data[1];
            DcInstance = data[2];
            // Unpacks byte 3 with the same masks; load sense needs no mask because shifting right
            // by 6 leaves only two bits.
            InverterEnableDisable = (InverterEnableDisable) (data[3] & 0x3);
            InverterMode = (InverterMode) ((data[3] >> 2) & 0xf);
            LoadSenseEnableDisable = (LoadSenseEnableDisable) (data[3] >> 6);
            // Low byte first, matching GetData; bytes 0x10, 0x27 decode to 10000.
            LoadSensePowerThreshold = (UInt16) (data[4] | (data[5] << 8));
            LoadSenseInterval = (UInt16) (data[6] | (data[7] << 8));
        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(InverterInstance), $"{InverterInstance}"},
            {nameof(AcInstance), $"{AcInstance}"},
            {nameof(DcInstance), $"{DcInstance}"},
            {nameof(InverterEnableDisable), $"{InverterEnableDisable}"},
            {nameof(InverterMode), $"{InverterMode}"},
            {nameof(LoadSenseEnableDisable), $"{LoadSenseEnableDisable}"},
            {nameof(LoadSensePowerThreshold), $"{LoadSensePowerThreshold}"},
            {nameof(LoadSenseInterval), $"{LoadSenseInterval}"},
        };

        public override string GetName() => "Inverter Configuration Status";
    }
}
