using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.LevelingControl;
using EvveTra.Infrastructure.Text;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Byte 0 is the operating mode. Bytes 1-4 hold two-bit jack or spring fields, and bytes 5-7
	/// are sent as 0xFF. The corner order differs from byte to byte, so it must be matched exactly
	/// against Populate.
	/// </summary>
	[ParameterGroup(131054)]
	public class LevelingControlCommandDg : DataGroupBase
	{
		#region Properties

		/// <summary>
		/// Gets or sets the operating mode.
		/// </summary>
		/// <value>
		/// The operating mode.
		/// </value>
		public LevelingStatusOperationMode OperatingMode { get; set; }

		/// <summary>
		/// Gets or sets the jack retract or air spring dump left rear.
		/// </summary>
		/// <value>
		/// The jack retract or air spring dump left rear.
		/// </value>
		public byte JackRetractOrAirSpringDumpLeftRear { get; set; }

		/// <summary>
		/// Gets or sets the jack extend or air spring fill left rear.
		/// </summary>
		/// <value>
		/// The jack extend or air spring fill left rear.
		/// </value>
		public byte JackExtendOrAirSpringFillLeftRear { get; set; }

		/// <summary>
		/// Gets or sets the jack retract or air spring dump right front.
		/// </summary>
		/// <value>
		/// The jack retract or air spring dump right front.
		/// </value>
		public byte JackRetractOrAirSpringDumpRightFront { get; set; }

		/// <summary>
		/// Gets or sets the jack extend or air spring fill right front.
		/// </summary>
		/// <value>
		/// The jack extend or air spring fill right front.
		/// </value>
		public byte JackExtendOrAirSpringFillRightFront { get; set; }

		/// <summary>
		/// Gets or sets the jack retract or air spring dump right rear.
		/// </summary>
		/// <value>
		/// The jack retract or air spring dump right rear.
		/// </value>
		public byte JackRetractOrAirSpringDumpRightRear { get; set; }

		/// <summary>
		/// Gets or sets the jack extend or air spring fill right rear.
		/// </summary>
		/// <value>
		/// The jack extend or air spring fill right rear.
		/// </value>
		public byte JackExtendOrAirSpringFillRightRear { get; set; }

		/// <summary>
		/// Gets or sets the jack retract or air spring dump left front.
		/// </summary>
		/// <value>
		/// The jack retract or air spring dump left front.
		/// </value>
		public byte JackRetractOrAirSpringDumpLeftFront { get; set; }

		/// <summary>
		/// Gets or sets the jack extend or air spring fill left front.
		/// </summary>
		/// <value>
		/// The jack extend or air spring fill left front.
		/// </value>
		public byte JackExtendOrAirSpringFillLeftFront { get; set; }

		/// <summary>
		/// Gets or sets the jack retract or air spring dump left middle.
		/// </summary>
		/// <value>
		/// The jack retract or air spring dump left middle.
		/// </value>
		public byte JackRetractOrAirSpringDumpLeftMiddle { get; set; }

		/// <summary>
		/// Gets or sets the jack extend or air spring fill left middle.
		/// </summary>
		/// <value>
		/// The jack extend or air spring fill left middle.
		/// </value>
		public byte JackExtendOrAirSpringFillLeftMiddle { get; set; }

		/// <summary>
		/// Gets or sets the jack retract or air spring dump right middle.
		/// </summary>
		/// <value>
		/// The jack retract or air spring dump right middle.
		/// </value>
		public byte JackRetractOrAirSpringDumpRightMiddle { get; set; }

		/// <summary>
		/// Gets or sets the jack extend or air spring fill right middle.
		/// </summary>
		/// <value>
		/// The jack extend or air spring fill right middle.
		/// </value>
		public byte JackExtendOrAirSpringFillRightMiddle { get; set; }

		/// <summary>
		/// Gets or sets the jack retract tongue.
		/// </summary>
		/// <value>
		/// The jack retract tongue.
		/// </value>
		public byte JackRetractTongue { get; set; }

		/// <summary>
		/// Gets or sets the jack extend tongue.
		/// </summary>
		/// <value>
		/// The jack extend tongue.
		/// </value>
		public byte JackExtendTongue { get; set; }

		#endregion

		#region IDataGroup Implementation

		/// <summary>
		/// Gets the default priority.
		/// </summary>
		/// <value>
		/// The default priority.
		/// </value>
		public override Priority DefaultPriority => Priority.Normal3;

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
			// Each byte packs four two-bit fields at bits 0, 2, 4 and 6. None of the fields are
			// masked on write, so a value above 3 corrupts its neighbour.
			return new byte[]
			{
				(byte) OperatingMode,
				(byte) (JackExtendOrAirSpringFillRightFront << 6 | JackRetractOrAirSpringDumpRightFront << 4 |
				        JackExtendOrAirSpringFillLeftRear << 2 |
				        JackRetractOrAirSpringDumpLeftRear),
				(byte) (JackExtendOrAirSpringFillLeftFront << 6 | JackRetractOrAirSpringDumpLeftFront << 4 |
				        JackExtendOrAirSpringFillRightRear << 2 |
				        JackRetractOrAirSpringDumpRightRear),
				(byte) (JackExtendOrAirSpringFillRightMiddle << 6 | JackRetractOrAirSpringDumpRightMiddle << 4 |
				        JackExtendOrAirSpringFillLeftMiddle << 2 | JackRetractOrAirSpringDumpLeftMiddle),
				(byte)(0xF0 | JackExtendTongue << 2 | JackRetractTongue),
				0xFF, 0xFF, 0xFF
			};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			// The operating mode takes the whole of byte 0 with no mask.
			OperatingMode = (LevelingStatusOperationMode) data[0];
			JackRetractOrAirSpringDumpLeftRear = (byte) (data[1] & 0x3);
			JackExtendOrAirSpringFillLeftRear = (byte) ((data[1] >> 2) & 0x3);
			JackRetractOrAirSpringDumpRightFront = (byte) ((data[1] >> 4) & 0x3);
			JackExtendOrAirSpringFillRightFront = (byte) ((data[1] >> 6) & 0x3);
			JackRetractOrAirSpringDumpRightRear = (byte) (data[2] & 0x3);
			JackExtendOrAirSpringFillRightRear = (byte) ((data[2] >> 2) & 0x3);
			JackRetractOrAirSpringDumpLeftFront = (byte) ((data[2] >> 4) & 0x3);
			JackExtendOrAirSpringFillLeftFront = (byte) ((data[2] >> 6) & 0x3);
			JackRetractOrAirSpringDumpLeftMiddle = (byte) (data[3] & 0x3);
			JackExtendOrAirSpringFillLeftMiddle = (byte) ((data[3] >> 2) & 0x3);
			JackRetractOrAirSpringDumpRightMiddle = (byte) ((data[3] >> 4) & 0x3);
			JackExtendOrAirSpringFillRightMiddle = (byte) ((data[3] >> 6) & 0x3);
			// The upper four bits of byte 4 are ignored, so the 0xF0 filler written by GetData
			// does not reach any field.
			JackRetractTongue = (byte) (data[4] & 0x3);
			JackExtendTongue = (byte) ((data[4] >> 2) & 0x3);
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(OperatingMode), $"{OperatingMode}"},
				{nameof(JackRetractOrAirSpringDumpLeftRear), $"{JackRetractOrAirSpringDumpLeftRear}"},
				{nameof(JackExtendOrAirSpringFillLeftRear), $"{JackExtendOrAirSpringFillLeftRear}"},
				{nameof(JackRetractOrAirSpringDumpRightFront), $"{JackRetractOrAirSpringDumpRightFront}"},
				{nameof(JackExtendOrAirSpringFillRightFront), $"{JackExtendOrAirSpringFillRightFront}"},
				{nameof(JackRetractOrAirSpringDumpRightRear), $"{JackRetractOrAirSpringDumpRightRear}"},
				{nameof(JackExtendOrAirSpringFillRightRear), $"{JackExtendOrAirSpringFillRightRear}"},
				{nameof(JackRetractOrAirSpringDumpLeftFront), $"{JackRetractOrAirSpringDumpLeftFront}"},
				{nameof(JackExtendOrAirSpringFillLeftFront), $"{JackExtendOrAirSpringFillLeftFront}"},
				{nameof(JackRetractOrAirSpringDumpLeftMiddle), $"{JackRetractOrAirSpringDumpLeftMiddle}"},
				{nameof(JackExtendOrAirSpringFillLeftMiddle), $"{JackExtendOrAirSpringFillLeftMiddle}"},
				{nameof(JackRetractOrAirSpringDumpRightMiddle), $"{JackRetractOrAirSpringDumpRightMiddle}"},
				{nameof(JackExtendOrAirSpringFillRightMiddle), $"{JackExtendOrAirSpringFillRightMiddle}"},
				{nameof(JackRetractTongue), $"{JackRetractTongue}"},
				{nameof(JackExtendTongue), $"{JackExtendTongue}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Leveling Control Command";
		}

		#endregion
	}
}
