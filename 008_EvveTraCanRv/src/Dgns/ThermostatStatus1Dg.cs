using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939;
using EvveTra.Can.Rv.Dgns.Thermostat;

namespace EvveTra.Can.Rv.Dgns
{
    /// <summary>
    /// Thermostat status: byte 1 packs schedule (bits 6-7), fan mode (bits 4-5) and operating mode
    /// (bits 0-3). Byte 2 is the fan speed in half-percent steps, and bytes 3-6 are the two
    /// setpoints as little-endian raw values.
    /// </summary>
    [ParameterGroup(131042)]
    public class ThermostatStatus1Dg : DataGroupBase
    {
        /// <summary>
        /// Fan Mode can be Auto, Continuous, or Cycle.
        /// </summary>
        public FanMode FanMode { get; set; }

        public ScheduleMode ScheduleMode { get; set; }

        public OperatingMode OperatingMode { get; set; }

        private UInt16 _fanSpeed;
        /// <summary>
        /// The Fan Speed is only settable when the Approved Fan Mode is set to Continuous Fan Speed mode.
        /// In this mode the thermostat will continue to run the fan to maintain the Fan Speed as set.
        /// 
        /// Note: The Fan Speed for Tempstar and Ducane is fixed to 100% only.  In this case the Fan will Not spin.
        /// When the Approved Fan Mode is set to Auto the Fan Speed set here is the max Fan Speed 
        /// the thermostat will use to maintain the operating mode and other limitations.
        /// </summary>
        public double FanSpeed { get { return _fanSpeed / 2.0; } set { _fanSpeed = (UInt16)(value * 2.0); } }

        public byte Instance { get; set; }

        private int _setpointTemperatureHeat;
        /// <summary>
        /// Setpoint temperature for Heating mode. Unit: degrees Celsius
        /// </summary>
        public double SetpointTemperatureHeat { get { return _setpointTemperatureHeat * 0.03125 - 273.0; } set { _setpointTemperatureHeat = Convert.ToInt32(((value + 273.0) / 0.03125)); } }

        private int _setpointTemperatureCool;
        /// <summary>
        /// Setpoint temperature for Cooling mode. Unit: degrees Celsius
        /// </summary>
        public double SetpointTemperatureCool { get { return _setpointTemperatureCool * 0.03125 - 273.0; } set { _setpointTemperatureCool = Convert.ToInt32(((value + 273.0) / 0.03125)); } }

        public override Priority DefaultPriority
        {
            get { return Priority.Six; }
        }

        public override bool IsSingleFrame
        {
            get { return true; }
        }

        public override byte[] GetData()
        {
            // Each enum is masked before shifting, so an out-of-range value cannot spill into the
            // neighbouring field.
            var data = new byte[]
            {
                Instance,
                (byte)(
                ((byte)ScheduleMode & 0b_00000011) << 6
                | ((byte)FanMode & 0b_000000011) << 4
                | (byte)OperatingMode & 0b_00001111
                ),
                (byte)_fanSpeed,
                (byte)(0xFF & _setpointTemperatureHeat),
                (byte)(0xFF & (_setpointTemperatureHeat >> 8)),
                (byte)(0xFF & _setpointTemperatureCool),
                (byte)(0xFF & (_setpointTemperatureCool >> 8)),
                0xFF
            };

            return data;
        }

        protected override void Populate(byte[] data)
        {
            Instance = data[0];
            OperatingMode = (OperatingMode)(data[1] & 0b_00001111);
            FanMode = (FanMode)((data[1] >> 4) & 0b_00000011);
            ScheduleMode = (ScheduleMode)((data[1] >> 6) & 0b_00000011);

            _fanSpeed = data[2];
            // No sign extension is applied, so raw values read back as 0-65535.
            _setpointTemperatureHeat = (data[4] << 8) | data[3];
            _setpointTemperatureCool = (data[6] << 8) | data[5];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "Instance", $"{ Instance }" },
                { "OperatingMode", $"{ OperatingMode }" },
                { "FanMode", $"{ FanMode }" },
                { "ScheduleMode", $"{ ScheduleMode }" },
                { "FanSpeed", $"{ FanSpeed }" },
                { "SetpointTemperatureHeat", $"{ SetpointTemperatureHeat }" },
                { "SetpointTemperatureCool", $"{ SetpointTemperatureCool }" }
            };
        }

        public override string GetName()
        {
            return "Thermostat Status 1";
        }
    }
}
