using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// Environmental readings in one 8-byte frame, little-endian.
    /// </summary>
    [ParameterGroup(130310)]
    public class EnvironmentalParametersPg : J1939ParameterGroupBase
    {
        private ushort _waterTemperature;
        private ushort _outsideAmbientAirTemperatureature;
        private ushort _atmosphericPressure;

        /// <summary>
        /// Gets or sets the sequence identifier.
        /// </summary>
        /// <value>
        /// The sequence identifier.
        /// </value>
        public byte SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the water temperature.
        /// </summary>
        /// <value>
        /// The water temperature Kelvin.
        /// </value>
        public ushort WaterTemperature
        {
            // The raw value is in 0.01 K steps. The getter truncates to whole kelvin, so raw 29315
            // (293.15 K) reads as 293.
            get { return (ushort)(_waterTemperature * 0.01); }
            // Whole kelvin multiplied by 100 must stay within 65535, so temperatures above 655 K
            // wrap.
            set { _waterTemperature = (ushort)(value / 0.01); }
        }

        /// <summary>
        /// Gets or sets the out side ambient air temperature.
        /// </summary>
        /// <value>
        /// The out side ambient air temperature Kelvin.
        /// </value>
        public ushort OutsideAmbientAirTemperature
        {
            get { return (ushort)(_outsideAmbientAirTemperatureature * 0.01); }
            set { _outsideAmbientAirTemperatureature = (ushort)(value / 0.01); }
        }

        /// <summary>
        /// Gets or sets the atmospheric pressure.
        /// </summary>
        /// <value>
        /// The atmospheric pressure Pascal.
        /// </value>
        public uint AtmosphericPressure
        {
            // The raw value is in 100 Pa steps, so sea-level pressure, about 101325 Pa, is raw
            // 1013; the setter truncates to whole hectopascals.
            get { return (uint)(_atmosphericPressure * 100); }
            set { _atmosphericPressure = (ushort)(value / 100); }
        }

        /// <summary>
        /// Should be 0xFF
        /// </summary>
        public byte NmeaReserved { get; set; } = 0xFF;

        public override Priority DefaultPriority { get; } = Priority.Network;
        public override bool IsSingleFrame { get; } = true;

        public override byte[] GetData()
        {
            return (new[] { SequenceId, (byte)_waterTemperature, (byte)(_waterTemperature >> 8),
                (byte)_outsideAmbientAirTemperatureature, (byte)(_outsideAmbientAirTemperatureature >>8),
                (byte)_atmosphericPressure,(byte)(_atmosphericPressure >>8), NmeaReserved });
        }

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            _waterTemperature = (ushort)((data[2] << 8) | data[1]);
            _outsideAmbientAirTemperatureature = (ushort)((data[4] << 8) | data[3]);
            // Byte 7 is not read back; NmeaReserved stays at its current value.
            _atmosphericPressure = (ushort)((data[6] << 8) | data[5]);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"SequenceId", string.Format("{0}",SequenceId) },
                {"WaterTemperature", string.Format("{0}",WaterTemperature) },
                {"OutsideAmbientAirTemperature", string.Format("{0}",OutsideAmbientAirTemperature) },
                {"AtmosphericPressure", string.Format("{0}",AtmosphericPressure) },
                {"NmeaReserved", string.Format("{0}",NmeaReserved) },
            };
        }

        public override string GetName()
        {
            return "Environmental Parameters 130310";
        }
    }
}
