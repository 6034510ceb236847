using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.GeneratorStatus;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Run time uses bytes 1-4 little-endian, load byte 5 and battery voltage bytes 6-7.
	/// </summary>
	[ParameterGroup(131036)]
	public class GeneratorStatus1Dg : DataGroupBase
	{
		/// <summary>
		/// The load is stored in steps of 0.5, for example 75.5 is stored as 151.
		/// </summary>
		private ushort _engineLoad;
		/// <summary>
		/// The battery voltage is stored in steps of 0.05 V, for example 12.6 V is stored as 252.
		/// </summary>
		private ushort _startBatteryVoltage;

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		public Status Status { get; set; }

		/// <summary>
		/// Gets or sets the engine run time.
		/// </summary>
		/// <value>
		/// The engine run time.
		/// </value>
		public uint EngineRunTime { get; set; }

		/// <summary>
		/// Gets or sets the engine load.
		/// </summary>
		/// <value>
		/// The engine load.
		/// </value>
		public double EngineLoad
		{
			get { return _engineLoad/2.0; }
			// The setter truncates and keeps up to 16 bits, but GetData sends only the low byte,
			// so loads of 128 or more do not survive the round trip.
			set { _engineLoad = (ushort) (value*2); }
		}

		/// <summary>
		/// Gets or sets the start battery voltage.
		/// </summary>
		/// <value>
		/// The start battery voltage.
		/// </value>
		public double StartBatteryVoltage
		{
			get { return _startBatteryVoltage/20.0; }
			// The setter truncates toward zero, for example 12.67 V is stored as 253 and reads
			// back as 12.65.
			set { _startBatteryVoltage = (ushort) (value*20); }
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
			return new[]
			{
				(byte) Status,
				(byte) (0xFF & EngineRunTime),
				(byte) (0xFF & (EngineRunTime >> 8)),
				(byte) (0xFF & (EngineRunTime >> 16)),
				(byte) (0xFF & (EngineRunTime >> 24)),
				(byte) _engineLoad,
				(byte) (0xFF & _startBatteryVoltage),
				(byte) (0xFF & (_startBatteryVoltage >> 8))
			};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			Status = (Status) data[0];
			// The cast to uint keeps byte 4 values of 0x80 or above as large positive values
			// rather than negative ones.
			EngineRunTime = (uint) ((data[4] << 24) | (data[3] << 16) | (data[2] << 8) | (data[1]));
			_engineLoad = data[5];
			_startBatteryVoltage = (ushort) ((data[7] << 8) | (data[6]));
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(Status), $"{Status}"},
				{nameof(EngineRunTime), $"{EngineRunTime}"},
				{nameof(EngineLoad), $"{EngineLoad}"},
				{nameof(StartBatteryVoltage), $"{StartBatteryVoltage}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Generator Status 1";
		}

		#endregion
	}
}
