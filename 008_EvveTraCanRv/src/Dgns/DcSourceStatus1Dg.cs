using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.DcSourceStatus;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// This class sets an explicit default priority, which the motor command above does not.
	/// </summary>
	[ParameterGroup(131069)]
	public class DcSourceStatus1Dg : DataGroupBase
	{
		/// <summary>
		/// The voltage is stored as raw counts of 0.05 V, for example 13.8 V is stored as 276.
		/// </summary>
		private ushort _dcVoltage;
		/// <summary>
		/// The current is stored in milliamps with an offset of 2,000,000,000, so zero amps is
		/// stored as 2,000,000,000.
		/// </summary>
		private int _dcCurrent;

		/// <summary>
		/// Gets or sets the instance.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
		public Instance Instance { get; set; }

		/// <summary>
		/// Gets or sets the device priority.
		/// </summary>
		/// <value>
		/// The device priority.
		/// </value>
		public DevicePriority DevicePriority { get; set; }

		/// <summary>
		/// Gets or sets the DC voltage.
		/// </summary>
		/// <value>
		/// The DC voltage.
		/// </value>
		public double DcVoltage
		{
			// The getter divides the raw counts by 20; the setter truncates toward zero and gives
			// no overflow check above 3276.75 V or below zero.
			get { return _dcVoltage/20.0; }
			set { _dcVoltage = (ushort) (value*20); }
		}

		/// <summary>
		/// Gets or sets the DC current.
		/// </summary>
		/// <value>
		/// The DC current.
		/// </value>
		public double DcCurrent
		{
			// A raw value of 1,999,998,500 reads as -1.5 A. The setter truncates and does not
			// check the int range, so magnitudes beyond roughly ±147,000 A are not representable.
			get { return (_dcCurrent - 2000000000)/1000.0; }
			set { _dcCurrent = (int) (value*1000 + 2000000000); }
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
			// Voltage occupies bytes 2-3 and current bytes 4-7, both little-endian.
			return new[]
			{
				(byte) Instance,
				(byte) DevicePriority,
				(byte) (0xFF & _dcVoltage),
				(byte) (0xFF & (_dcVoltage >> 8)),
				(byte) (0xFF & _dcCurrent),
				(byte) (0xFF & (_dcCurrent >> 8)),
				(byte) (0xFF & (_dcCurrent >> 16)),
				(byte) (0xFF & (_dcCurrent >> 24)),
			};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			Instance = (Instance) data[0];
			DevicePriority = (DevicePriority) data[1];
			_dcVoltage = (ushort) ((data[3] << 8) | data[2]);
			// Byte 7 is shifted into the sign bit, so raw values with byte 7 at 0x80 or above
			// decode as negative ints before the offset is removed.
			_dcCurrent = (data[7] << 24) | (data[6] << 16) | (data[5] << 8) | (data[4]);
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(Instance), $"{Instance}"},
				{nameof(DevicePriority), $"{DevicePriority}"},
				{nameof(DcVoltage), $"{DcVoltage}"},
				{nameof(DcCurrent), $"{DcCurrent}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Dc Source Status 1";
		}

		#endregion
	}
}
