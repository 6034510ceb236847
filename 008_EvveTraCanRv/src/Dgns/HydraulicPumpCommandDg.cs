using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.LevelingControl;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Only byte 0 carries data: the run field is in bits 0-1 and the direction in bits 2-3. All
	/// other bits are sent as 1.
	/// </summary>
	[ParameterGroup(130748)]
	public class HydraulicPumpCommandDg : DataGroupBase
	{
		/// <summary>
		/// Gets or sets the pump run.
		/// </summary>
		/// <value>
		/// The pump run.
		/// </value>
		public PumpRun PumpRun { get; set; }

		/// <summary>
		/// Gets or sets the pump direction.
		/// </summary>
		/// <value>
		/// The pump direction.
		/// </value>
		public PumpDirectionCommand PumpDirection { get; set; }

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
			// The enum values are not masked on write, so a run value above 3 overlaps the
			// direction bits and a direction above 63 is lost past the byte. Bits 4-7 of byte 0
			// are sent as zero, not 1.
			return new[]
			{
				(byte)((byte)PumpDirection << 2 | (byte)PumpRun),
				(byte) 0xFF,
				(byte) 0xFF,
				(byte) 0xFF,
				(byte) 0xFF,
				(byte) 0xFF,
				(byte) 0xFF,
				(byte) 0xFF
			};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			// Only two bits are read for each field, so enum values above 3 cannot round-trip.
			PumpRun = (PumpRun)(byte) (data[0] & 0x3);
			PumpDirection = (PumpDirectionCommand)(byte) ((data[0] >> 2) & 0x3);
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(PumpRun), $"{PumpRun}"},
				{nameof(PumpDirection), $"{PumpDirection}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Hydraulic Pump Command";
		}

		#endregion
	}
}
