using System;
using EvveTra.Can.Messaging;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// The frame is eight whole bytes in property order, with no bit packing, so every field
	/// carries its full 0-255 range.
	/// </summary>
	[ParameterGroup(DataGroupNumber.DcMotorControlCommand)]
	public class DcMotorControlCommand : DataGroupBase
	{
		#region IDataGroup Implementation

		/// <summary>
		/// Is Single Frame
		/// </summary>
		public override bool IsSingleFrame => true;

		/// <summary>
		/// Motor Instance 0 to 255
		/// </summary>
		public byte Instance { get; set; }

		/// <summary>
		/// Motor group
		/// </summary>
		public byte Group { get; set; }

		/// <summary>
		/// Motor operating status
		/// </summary>
		public byte OperatingStatus { get; set; }

		/// <summary>
		/// Motor control information Data
		/// </summary>
		public MotorCommand Command { get; set; }

		/// <summary>
		/// Duration of the commanded state
		/// </summary>
		public byte Duration { get; set; }

		/// <summary>
		/// Motor interlock
		/// </summary>
		public byte Interlock { get; set; }

		/// <summary>
		/// This is written to and read from byte 6 so that it round-trips, but it is left out of
		/// the key-value listing.
		/// </summary>
		public byte Reserved { get; set; }

		/// <summary>
		/// Short duration of the commanded state
		/// </summary>
		public byte ShortDuration { get; set; }

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <returns>byte array</returns>
		public override byte[] GetData()
		{
			// The byte order here must match the indexes that Populate reads.
			return new[] {Instance, Group, OperatingStatus, (byte) Command, Duration, Interlock, Reserved, ShortDuration};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			Instance = data[0];
			Group = data[1];
			OperatingStatus = data[2];
			Command = (MotorCommand) data[3];
			Duration = data[4];
			Interlock = data[5];
			Reserved = data[6];
			ShortDuration = data[7];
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
				{nameof(Group), $"{Group}"},
				{nameof(OperatingStatus), $"{OperatingStatus}"},
				{nameof(Command), $"{Command}"},
				{nameof(Duration), $"{Duration}"},
				{nameof(Interlock), $"{Interlock}"},
				{nameof(ShortDuration), $"{ShortDuration}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Motor Control Command";
		}

		#endregion
	}
}
