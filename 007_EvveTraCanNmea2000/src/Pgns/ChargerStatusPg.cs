/*
 * Encodes and decodes the eight-byte charger status frame registered as 127507. It carries the
 * charger and battery instances, operating state and charge mode as nibbles, enable and
 * equalization-pending flags as two-bit fields, and a little-endian equalization time. SetData
 * reads back the value fields and skips the trailing reserved bytes. GetKeyValues lists the
 * properties as text.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.N2k.Charger;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(127507)]
    public class ChargerStatusPg : J1939ParameterGroupBase
    {
        public byte NmeaReserved { get; set; } = 0x0F;

        public byte ChargerInstance { get; set; }
        public byte BatteryInstance { get; set; }
        public OperatingState OperatingState { get; set; }
        public ChargeMode ChargeMode { get; set; }
        public ChargerEnableDisable ChargerEnableDisable { get; set; }
        public EqualizationPending EqualizationPending { get; set; }
        public ushort EqualizationTimeRemaining { get; set; }

        public override Priority DefaultPriority { get; } = Priority.OverrideControl;

        /// <summary>
        /// A getter-only property with no initializer, so this is always false.
        /// </summary>
        public override bool IsSingleFrame { get; }

        public override byte[] GetData()
        {
            return new byte[]
            {
                ChargerInstance, //0
                BatteryInstance, //1
                (byte) (((byte) ChargeMode << 4) | ((byte)OperatingState & 0x0F)), //2
                (byte) ((NmeaReserved & 0xF00) | (((byte) EqualizationPending & 0x03) << 2) | ((byte) ChargerEnableDisable & 0x03)), //3
                (byte)EqualizationTimeRemaining, //NB!!! Two bytes Minutes(0-65,535) 
                (byte)(EqualizationTimeRemaining >> 8), //NB!!! Two bytes Minutes(0-65,535),
                0xFF, 0xFF //Reserved, Fill with “1” to ensure Preferred Length
            };
        }

        public override void SetData(byte[] data)
        {
            ChargerInstance = data[0];
            BatteryInstance = data[1];

            // Example: data[2] = 0x52 gives a raw operating state of 2 and a raw charge mode of 5.
            OperatingState = (OperatingState) (data[2] & 0x0F);
            ChargeMode = (ChargeMode) ((data[2] & 0xF0) >> 4);

            // Bits 0-1 of byte 3 hold the enable state and bits 2-3 hold equalization pending,
            // matching the layout GetData writes.
            ChargerEnableDisable = (ChargerEnableDisable) (data[3] & 0x03);
            EqualizationPending = (EqualizationPending) ((data[3] >> 2) & 0x03);

            // The value is read low byte first, so 0x5A, 0x00 decodes to 90. Only bytes 0-5 are
            // read, so the array must hold at least six bytes.
            EqualizationTimeRemaining = (ushort) ((data[5] << 8) | data[4]);
        }

        public override int GetFieldSize(int fieldNumber)
        {
            throw new System.NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new System.NotImplementedException();
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {"ChargerInstance", $"{ChargerInstance}"},
                {"BatteryInstance", $"{BatteryInstance}"},
                {"OperatingState", $"{OperatingState}"},

                {"ChargeMode", $"{ChargeMode}"},
                {"ChargerEnableDisable", $"{ChargerEnableDisable}"},
                {"EqualizationPending", $"{EqualizationPending}"},

                {"NmeaReserved", $"{NmeaReserved}"},
                {"EqualizationTimeRemaining", $"{EqualizationTimeRemaining}"}
            };
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new System.NotImplementedException();
        }

        public override string GetName()
        {
            return "Charger Status";
        }
    }
}
