/*
 * Converts the temperature parameter group between properties and an eight-byte payload.
 * Temperatures are exposed in degrees Celsius but kept as private counts of 0.01 K, shared by the
 * setters, GetData and SetData. Each temperature is sent as 16 bits. The field-number accessors
 * are not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Environmental;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.Temperature)]
    public class TemperaturePg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Only the low 16 bits are sent, so the range on the wire is 0 to 655.35 K, that is
        /// -273.15 to 382.2 °C.
        /// </summary>
        private int _actualTemperature;
        private int _setTemperature;

        public override Priority DefaultPriority { get; } = Priority.Priority5;

        public override bool IsSingleFrame { get; } = true;

        public byte SequenceId { get; set; }

        public byte TemperatureInstance { get; set; }

        public TemperatureSource TemperatureSource { get; set; }

        /*
         *  Measurement field Precision 0.01 Units 'K'
         */

        public Double ActualTemperature
        {
            get { return ((double)_actualTemperature * 0.01) - 273.15; }
            // 20 °C gives about (20 + 273.15) / 0.01 = 29315; this (int) cast truncates, while the
            // SetTemperature setter rounds with Convert.ToInt32.
            set { _actualTemperature = (int)((value + 273.15) / 0.01); }
        }

        public Double SetTemperature
        {
            get { return ((double)_setTemperature * 0.01) - 273.15; }
            set { _setTemperature = Convert.ToInt32((value + 273.15) / 0.01); }
        }

        public byte NmeaReserved { get; set; }

        /// <summary>
        /// 29315 is 0x7283 and goes out low byte first as 0x83, 0x72 in bytes 3–4; the set value
        /// fills bytes 5–6.
        /// </summary>
        public override byte[] GetData() => new byte[]
        {
            SequenceId,
            TemperatureInstance,
            (byte) TemperatureSource,
            (byte) _actualTemperature,
            (byte) (_actualTemperature >> 8),
            (byte) _setTemperature,
            (byte) (_setTemperature >> 8),
            NmeaReserved
        };

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            TemperatureInstance = data[1];
            TemperatureSource = (TemperatureSource) data[2];
            // Both values are read low byte first, and the ushort cast keeps them within 0–65535.
            _actualTemperature = (ushort) ((data[4] << 8) | data[3]);
            _setTemperature = (ushort)((data[6] << 8) | data[5]);
            NmeaReserved = data[7];
        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(SequenceId),$"{SequenceId}"},
            {nameof(TemperatureInstance), $"{TemperatureInstance}"},
            {nameof(TemperatureSource), $"{TemperatureSource}"},
            {nameof(ActualTemperature),$"{ActualTemperature}"},
            {nameof(SetTemperature),$"{SetTemperature}"},
            {nameof(NmeaReserved),$"{NmeaReserved}"},
        };

        public override string GetName() => "Temperature";
    }
}
