using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.LevelingControl;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Byte 0 packs the four two-bit switch and run fields; byte 1 bits 0-1 hold the direction.
	/// </summary>
	[ParameterGroup(131050)]
	public class HydraulicPumpStatusDg : DataGroupBase
	{
		/// <summary>
		/// The voltage is stored in 0.05 V counts, for example 12 V is stored as 240.
		/// </summary>
		private ushort _voltage;
		/// <summary>
		/// The temperature is stored with an offset of 40, so a raw value of 0 means -40 and 100
		/// means 60.
		/// </summary>
		private int _motorTemperature;

		/// <summary>
		/// Gets or sets the pump mainfold high pressure switch.
		/// </summary>
		/// <value>
		/// The pump mainfold high pressure switch.
		/// </value>
		public PumpMainfoldHighPressureSwitch PumpMainfoldHighPressureSwitch { get; set; }

		/// <summary>
		/// Gets or sets the pump mainfold minimum pressure switch.
		/// </summary>
		/// <value>
		/// The pump mainfold minimum pressure switch.
		/// </value>
		public PumpMainfoldMinimumPressureSwitch PumpMainfoldMinimumPressureSwitch { get; set; }

		/// <summary>
		/// Gets or sets the pump mainfold low fluid switch.
		/// </summary>
		/// <value>
		/// The pump mainfold low fluid switch.
		/// </value>
		public PumpMainfoldLowFluidSwitch PumpMainfoldLowFluidSwitch { get; set; }

		/// <summary>
		/// Gets or sets the pump run status.
		/// </summary>
		/// <value>
		/// The pump run status.
		/// </value>
		public PumpRunStatus PumpRunStatus { get; set; }

		/// <summary>
		/// Gets or sets the pump direction.
		/// </summary>
		/// <value>
		/// The pump direction.
		/// </value>
		public PumpDirection PumpDirection { get; set; }

		/// <summary>
		/// Gets or sets the voltage.
		/// </summary>
		/// <value>
		/// The voltage.
		/// </value>
		public double Voltage
		{
			get { return _voltage/20.0; }
			set
			{
				// The setter truncates toward zero and wraps to 16 bits with no range check.
				_voltage = (ushort) (value*20);
			}
		}

		/// <summary>
		/// Gets or sets the current.
		/// </summary>
		/// <value>
		/// The current.
		/// </value>
		public byte Current { get; set; }

		/// <summary>
		/// Gets or sets the motor temperature.
		/// </summary>
		/// <value>
		/// The motor temperature.
		/// </value>
		public int MotorTemperature
		{
			get { return _motorTemperature - 40; }
			// On the wire this travels as one byte, so only temperatures from -40 to 215 survive
			// the round trip.
			set { _motorTemperature = value + 40; }
		}

		#region IDataGroup Implementation

		/// <summary>
		/// Gets the default priority.
		/// </summary>
		/// <value>
		/// The default priority.
		/// </value>
		public override Priority DefaultPriority => Priority.Normal6;

		/// <summary>
		/// Gets a value indicating whether this instance is a single frame.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is a single frame; otherwise, <c>false</c>.
		/// </value>
		public override bool IsSingleFrame => true;

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <returns>byte array</returns>
		public override byte[] GetData()
		{
			// None of the fields in byte 0 are masked, so a value above 3 in the run, low-fluid or
			// minimum-pressure field overlaps its neighbour. Bytes 6 and 7 are sent as 0xFF.
			return new byte[]
			{
				(byte) ((byte) PumpRunStatus << 6 | (byte) PumpMainfoldLowFluidSwitch << 4 |
				        (byte) PumpMainfoldMinimumPressureSwitch << 2 | (byte) PumpMainfoldHighPressureSwitch),
				(byte) ((byte)PumpDirection & 0x3),
				(byte) (0xFF & _voltage),
				(byte) (0xFF & (_voltage >> 8)),
				Current,
				(byte)_motorTemperature,
				0xFF,
				0xFF
			};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			PumpMainfoldHighPressureSwitch =
				(PumpMainfoldHighPressureSwitch) (byte) (data[0] & 0x3);
			PumpMainfoldMinimumPressureSwitch =
				(PumpMainfoldMinimumPressureSwitch) (byte) ((data[0] >> 2) & 0x3);
			PumpMainfoldLowFluidSwitch = (PumpMainfoldLowFluidSwitch) (byte) ((data[0] >> 4) & 0x3);
			PumpRunStatus = (PumpRunStatus) (byte) ((data[0] >> 6) & 0x3);
			PumpDirection =
				(PumpDirection) (byte) ((data[1]) & 0x3);
			// The voltage is read little-endian from bytes 2-3.
			_voltage = (ushort) ((data[3] << 8) | (data[2]));
			Current = data[4];
			// Only one byte is read, so the stored raw temperature is always between 0 and 255.
			_motorTemperature = data[5];
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(PumpMainfoldHighPressureSwitch), $"{PumpMainfoldHighPressureSwitch}"},
				{nameof(PumpMainfoldMinimumPressureSwitch), $"{PumpMainfoldMinimumPressureSwitch}"},
				{nameof(PumpMainfoldLowFluidSwitch), $"{PumpMainfoldLowFluidSwitch}"},
				{nameof(PumpRunStatus), $"{PumpRunStatus}"},
				{nameof(PumpDirection), $"{PumpDirection}"},
				{nameof(Voltage), $"{Voltage}"},
				{nameof(Current), $"{Current}"},
				{nameof(MotorTemperature), $"{MotorTemperature}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Hydraulic Pump Status";
		}

		#endregion
	}
}
