/*
 * Serializes charger configuration settings into an eight-byte frame registered as 127510. The
 * frame holds two instance bytes, an enable field, a current limit, mode settings packed into
 * nibbles and two-bit fields, and a little-endian equalize time. GetKeyValues lists the same
 * properties as text.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.N2k.Charger;


namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(127510)]
    public class ChargerConfigurationStatusPg : J1939ParameterGroupBase
    {
        public byte ChargerInstance { get; set; }
        public byte BatteryInstance { get; set; }
        public ChargerEnableDisable ChargerEnableDisable { get; set; }
        public byte NmeaReserved { get; set; } = 0x3F;

        public byte ChargeCurrentLimit { get; set; }
        public ChargingAlgorithm ChargingAlgorithm { get; set; } = ChargingAlgorithm.DataNotAvailable;

        /// <summary>
        /// ChargeMode and the estimated temperature setting default to DataNotAvailable, so a frame
        /// built without setting them reports that value.
        /// </summary>
        public ChargeMode ChargeMode { get; set; } = ChargeMode.DataNotAvailable;

        public EstimatedBatteryTempNoSensor EstimatedBatteryTempNoSensor { get; set; } = EstimatedBatteryTempNoSensor.DataNotAvailable;

        public EqualizeOneTimeEnableDisable EqualizeOneTimeEnableDisable { get; set; }
        public OverChargeEnableDisable OverChargeEnableDisable { get; set; }

        public ushort EqualizeTime { get; set; }

        public override Priority DefaultPriority { get; } = Priority.OverrideControl;
        /// <summary>
        /// A getter-only property with no initializer and no constructor to set it, so it is always
        /// false.
        /// </summary>
        public override bool IsSingleFrame { get; }

        public override byte[] GetData()
        {
            // Byte 2 carries the enable state in bits 0-1. Byte 4 puts the estimated-temperature
            // setting in its high nibble and ChargeMode in its low nibble. Byte 5 holds
            // over-charge in bits 2-3 and one-time equalize in bits 0-1, with the upper nibble
            // zero. Each enum is masked to its width so a larger value cannot spill into a
            // neighbouring field.
            var data = new byte[]
            {
                ChargerInstance, BatteryInstance, (byte) ((NmeaReserved & 0x3F0) | ((byte)ChargerEnableDisable & 0x03)),
                ChargeCurrentLimit,
                (byte) ((((byte)EstimatedBatteryTempNoSensor & 0x0F) << 4) | ((byte)ChargeMode & 0x0F)),
                (byte) (0x00 | (((byte)OverChargeEnableDisable & 0x03) << 2) | ((byte)EqualizeOneTimeEnableDisable & 0x03)),
                (byte) EqualizeTime, 0x00
            };

            // Byte 7 gets the high byte of EqualizeTime after the array is built, completing the
            // little-endian pair begun at byte 6. For example, 300 gives 0x2C and then 0x01.
            data[7] = (byte) (EqualizeTime >> 8);

            return data;
        }

        public override void SetData(byte[] data)
        {
            throw new System.NotImplementedException();
        }

        public override int GetFieldSize(int fieldNumber)
        {
            throw new System.NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new System.NotImplementedException();
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new System.NotImplementedException();
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {"ChargerInstance", $"{ChargerInstance}"},
                {"BatteryInstance", $"{BatteryInstance}"},
                {"ChargerEnableDisable", $"{ChargerEnableDisable}"},
                {"NmeaReserved", $"{NmeaReserved}"},
                {"ChargeCurrentLimit", $"{ChargeCurrentLimit}"},
                {"ChargingAlgorithm", $"{ChargingAlgorithm}"},
                {"ChargeMode", $"{ChargeMode}"},
                {"EstimatedBatteryTempNoSensor", $"{EstimatedBatteryTempNoSensor}"},
                {"EqualizeOneTimeEnableDisable", $"{EqualizeOneTimeEnableDisable}"},
                {"OverChargeEnableDisable", $"{OverChargeEnableDisable}"},
                {"EqualizeTime", $"{EqualizeTime}"},
            };
        }

        public override string GetName()
        {
            return "Charger Status";
        }
    }
}
