/*
 * Encodes and decodes an eight-byte battery status frame: the instance, then voltage, current and
 * case temperature as little-endian 16-bit raw values, then a sequence id. The double properties
 * convert between engineering units and the raw fields that GetData and SetData move, so a value
 * survives a round trip only to the resolution of its raw scale.
 */
using System.Collections.Generic;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;


namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.BatteryStatus)]
    public class BatteryStatusPg : J1939ParameterGroupBase
    {
        public byte BatteryInstance { get; set; }
        public byte SequenceId { get; set; }

        /// <summary>
        /// Raw voltage in signed 0.01 V steps; a raw value of 1250 reads back as about 12.5 V and
        /// is sent as bytes 0xE2, 0x04.
        /// </summary>
        private short _batteryVoltage;
        /// <summary>
        /// Raw current in 0.1 A steps; it is signed, so a negative current travels as a two's
        /// complement value.
        /// </summary>
        private short _batteryCurrent;
        /// <summary>
        /// Raw temperature in 0.01 K steps. The getter subtracts 273.15 to give Celsius, so a raw
        /// value of 0 reads as -273.15.
        /// </summary>
        private ushort _batteryCaseTemperature;

        public double BatteryVoltage
        {
            get => _batteryVoltage * 0.01;
            // The cast truncates toward zero rather than rounding, so a value can come back one
            // raw step lower than written.
            set => _batteryVoltage = (short)(value / 0.01);
        }

        public double BatteryCurrent
        {
            get => _batteryCurrent * 0.1;
            set => _batteryCurrent = (short)(value / 0.1);
        }

        public double BatteryCaseTemperature
        {
            get => _batteryCaseTemperature * 0.01 - 273.15;
            set => _batteryCaseTemperature = (ushort)((value + 273.15) / 0.01);
        }

        public override bool IsSingleFrame => true;

        public override Priority DefaultPriority => Priority.OverrideControl;

        public override byte[] GetData()
        {
            return new[]
            {
                BatteryInstance, (byte) _batteryVoltage, (byte) (_batteryVoltage >> 8), (byte) _batteryCurrent,
                (byte) (_batteryCurrent >> 8), (byte) _batteryCaseTemperature, (byte) (_batteryCaseTemperature >> 8),
                SequenceId
            };
        }

        public override void SetData(byte[] data)
        {
            BatteryInstance = data[0];

            // Each pair is combined low byte first, and the short cast restores the sign of
            // voltage and current. The array must hold at least eight bytes.
            _batteryVoltage = (short) ((data[2] << 8) | data[1]);
            _batteryCurrent = (short) ((data[4] << 8) | data[3]);
            _batteryCaseTemperature = (ushort) ((data[6] << 8) | data[5]);

            SequenceId = data[7];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {"BatteryInstance", $"{BatteryInstance}"},
                {"BatteryVoltage", $"{BatteryVoltage}V"},
                {"BatteryCurrent", $"{BatteryCurrent}A"},
                {"BatteryCaseTemperature", $"{BatteryCaseTemperature}*C"},
                {"SequenceId", $"{SequenceId}"}
            };
        }

        public override string GetName()
        {
            return "Battery Status";
        }

        /// <summary>
        /// Reports BatteryInstance as this group's instance key.
        /// </summary>
        public override IEnumerable<string> GetInstanceIds()
        {
            return new List<string> {"BatteryInstance"};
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
    }
}
