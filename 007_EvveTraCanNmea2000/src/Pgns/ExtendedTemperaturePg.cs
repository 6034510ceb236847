/*
 * Converts the extended temperature parameter group between properties and an eight-byte payload.
 * Temperatures are exposed in degrees Celsius but kept as private integer counts of Kelvin, which
 * the setters, GetData and SetData all share. GetData writes the actual value as 24 bits and the
 * set value as 16 bits. The field-number accessors are not implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Environmental;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.ExtendedTemperature)]
    public class ExtendedTemperaturePg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Raw actual temperature in 0.001 K steps; only its low 24 bits reach the payload.
        /// </summary>
        private int _actualTemperature;
        private int _setTemperature;

        public override Priority DefaultPriority { get; } = Priority.Priority5;

        public override bool IsSingleFrame { get; } = true;

        public byte SequenceId { get; set; }

        public byte TemperatureInstance { get; set; }

        public TemperatureSource TemperatureSource { get; set; }

        /*
         *  Measurement field Precision 0.001 Units 'K'
         */

        public Double ActualTemperature
        {
            get { return ((double)_actualTemperature * 0.001) - 273.15; }
            // 20 °C becomes about (20 + 273.15) / 0.001 = 293150; the (int) cast truncates toward
            // zero rather than rounding.
            set { _actualTemperature = (int)((value + 273.15) / 0.001); }
        }

        public Double SetTemperature
        {
            get { return ((double)_setTemperature * 0.1) - 273.15; }
            // Uses 0.1 K steps and Convert.ToInt32, which rounds to nearest; 26.85 °C gives about
            // 3000.
            set { _setTemperature = Convert.ToInt32((value + 273.15) / 0.1); }
        }

        /// <summary>
        /// 293150 is 0x04791E and goes out low byte first as 0x1E, 0x79, 0x04 in bytes 3–5; the set
        /// value fills bytes 6–7.
        /// </summary>
        public override byte[] GetData() => new byte[]
            {
                SequenceId,
                TemperatureInstance,
                (byte)TemperatureSource,
                (byte)_actualTemperature,
                (byte)(_actualTemperature >> 8),
                (byte)(_actualTemperature >> 16),
                (byte)_setTemperature,
                (byte)(_setTemperature >> 8)
            };

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            TemperatureInstance = data[1];
            TemperatureSource = (TemperatureSource)data[2];
            
            // The 24 bits are read unsigned, so the decoded count ranges from 0 to 16777215.
            _actualTemperature = (data[5] << 16) | (data[4] << 8) | data[3];
            _setTemperature = (ushort)((data[7] << 8) | data[6]);

        }

        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(SequenceId),$"{SequenceId}"},
            {nameof(TemperatureInstance), $"{TemperatureInstance}"},
            {nameof(TemperatureSource), $"{TemperatureSource}"},
            {nameof(ActualTemperature),$"{ActualTemperature}"},
            {nameof(SetTemperature),$"{SetTemperature}"}
        };

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override string GetName() => "Extended Temperature";
    }
}
