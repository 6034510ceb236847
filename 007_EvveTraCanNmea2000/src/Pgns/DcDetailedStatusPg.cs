using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// DC battery status. It is 11 bytes when the capacity is present; older 9-byte payloads are
    /// accepted too.
    /// </summary>
    [ParameterGroup((int)ParameterGroupNumber.DcDetailedStatus)]
    public class DcDetailedStatusPg : J1939ParameterGroupBase
    {
        private ushort _rippleVoltage;
        private ushort _batteryCapacity;

        /// <summary>
        /// Gets or sets the sequence identifier.
        /// </summary>
        /// <value>
        /// The sequence identifier.
        /// </value>
        public byte SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the dc instance.
        /// </summary>
        /// <value>
        /// The dc instance.
        /// </value>
        public byte DcInstance { get; set; }

        /// <summary>
        /// Gets or sets the type of the dc.
        /// </summary>
        /// <value>
        /// The type of the dc.
        /// </value>
        public byte DcType { get; set; }

        /// <summary>
        /// Gets or sets the state of the charge.
        /// </summary>
        /// <value>
        /// The state of the charge.
        /// </value>
        public byte StateOfCharge { get; set; }

        /// <summary>
        /// Gets or sets the state of the health.
        /// </summary>
        /// <value>
        /// The state of the health.
        /// </value>
        public byte StateOfHealth { get; set; }

        /// <summary>
        /// Gets or sets the time remaining.
        /// </summary>
        /// <value>
        /// The time remaining.
        /// </value>
        public ushort TimeRemaining { get; set; }

        public double RippleVoltage
        {
            // The raw value is in units of 1 mV; for example, raw 250 reads as 0.25 V. The setter
            // truncates and, above 65.535 V, wraps.
            get { return _rippleVoltage * 0.001; }
            set { _rippleVoltage = (ushort)(value / 0.001); }
        }

        public double BatteryCapacity
        {
            // The raw value is in coulombs (A·s); dividing by 3600 gives Ah, so 36000 reads as 10
            // Ah. Only capacities up to about 18.2 Ah fit in 16 bits before wrapping.
            get { return _batteryCapacity / 3600.0; }
            set { _batteryCapacity = (ushort)(value * 3600); }
        }

        public override bool IsSingleFrame
        {
            get { return false; }
        }

        public override Priority DefaultPriority
        {
            get { return Priority.InformationalProprietaryOrDefault; }
        }

        public override byte[] GetData()
        {
            // Multi-byte values are little-endian: the low byte comes first.
            return (new[] { SequenceId, DcInstance, DcType, StateOfCharge,
                StateOfHealth, (byte)TimeRemaining,(byte)(TimeRemaining >> 8),(byte)_rippleVoltage,(byte)(_rippleVoltage >> 8),
                (byte)_batteryCapacity, (byte)(_batteryCapacity >>8)});
        }

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            DcInstance = data[1];
            DcType = data[2];
            StateOfCharge = data[3];
            StateOfHealth = data[4];
            TimeRemaining = (ushort)(data[6] << 8 | data[5]);
            _rippleVoltage = (ushort)(data[8] << 8 | data[7]);

            // A 9-byte payload leaves the earlier capacity unchanged instead of clearing it. Any
            // payload shorter than 9 bytes throws.
            if (data.Length == 11)
            {
                _batteryCapacity = (ushort)(data[10] << 8 | data[9]);
            }
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"SequenceId",string.Format("{0}",SequenceId) },
                {"DcInstance", string.Format("{0}",DcInstance)},
                {"DcType", string.Format("{0}",DcType) },
                {"StateOfCharge", string.Format("{0}%",StateOfCharge)},
                {"StateOfHealth", string.Format("{0}%",StateOfHealth) },
                {"TimeRemaining", string.Format("{0}min",TimeRemaining) },
                {"RippleVoltage", string.Format("{0}Vrms",RippleVoltage) },
                {"BatteryCapacity", string.Format("{0}Ah",BatteryCapacity)}
            };
        }

        public override string GetName()
        {
            return "DC Detailed Status";
        }
    }
}
