using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.AasCommand;
using Priority = EvveTra.Can.Messaging.Priority;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// AAS Control Status
	/// </summary>
	[ParameterGroup(131058)]
	public class AasStatusDg : DataGroupBase
	{
		/// <summary>
		/// AAS Operation Mode
		/// </summary>
		public AasOperationMode AasOperatingMode { get; set; }

		/// <summary>
		/// AAS Mode
		/// </summary>
		public AasMode AasMode { get; set; }

		/// <summary>
		/// RalleLio Special?
		/// </summary>
		public byte RalleLioSpecial_Bit8 { get; set; }

		/// <summary>
		/// Left front sensor
		/// </summary>
		public byte LeftFrontSensorMode { get; set; }

		/// <summary>
		/// Right front sensor
		/// </summary>
		public byte RightFrontSensorMode { get; set; }

		/// <summary>
		/// Right rear sensor
		/// </summary>
		public byte RightRearSensorMode { get; set; }

		/// <summary>
		/// Left rear sensor
		/// </summary>
		public byte LeftRearSensorMode { get; set; }

		/// <summary>
		/// Tag Axle Position
		/// </summary>
		public byte TagAxlePosition { get; set; }

		/// <summary>
		/// DefaultPriority
		/// </summary>
		public override Priority DefaultPriority => Priority.Normal3;

		/// <summary>
		/// Is Single Frame
		/// </summary>
		public override bool IsSingleFrame => true;

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <returns>byte array, length: 8</returns>
		public override byte[] GetData()
		{
			// Byte 0 packs the operating mode in bits 0-1, the mode in bits 2-5 and the special
			// bit in bit 7; bit 6 stays zero. Only the operating mode is masked, so a mode value
			// above 15 or a special value above 1 spills into the neighbouring bits or past the
			// byte.
			return new byte[]
			{
				(byte)(RalleLioSpecial_Bit8 << 7 | (byte)AasMode << 2 | ((byte)AasOperatingMode & 0x03)),
				LeftFrontSensorMode,
				RightFrontSensorMode,
				RightRearSensorMode,
				LeftRearSensorMode,
				TagAxlePosition,
				0,
				0
			};
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			// Only the low two bits are read, so an operating mode written with a value above 3
			// does not survive the round trip.
			AasOperatingMode = (AasOperationMode)(data[0] & 0x03);
			AasMode = (AasMode)((data[0] >> 2) & 0x0F);
			// No mask is needed here because a byte shifted right by 7 can only be 0 or 1.
			RalleLioSpecial_Bit8 = (byte)(data[0] >> 7);
			LeftFrontSensorMode = data[1];
			RightFrontSensorMode = data[2];
			RightRearSensorMode = data[3];
			LeftRearSensorMode = data[4];
			// Bytes 6 and 7 are written as zero and ignored on read.
			TagAxlePosition = data[5];
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			// This label differs from the property name, so anything matching on keys must use
			// this string for the special bit.
			return new KeyValueCollection
			{
				{nameof(AasOperatingMode), $"{AasOperatingMode}"},
				{nameof(AasMode), $"{AasMode}"},
				{"RalleLio Write Preset Bit", $"{RalleLioSpecial_Bit8}"},
				{nameof(LeftFrontSensorMode), $"{LeftFrontSensorMode}"},
				{nameof(RightFrontSensorMode), $"{RightFrontSensorMode}"},
				{nameof(RightRearSensorMode), $"{RightRearSensorMode}"},
				{nameof(LeftRearSensorMode), $"{LeftRearSensorMode}"},
				{nameof(TagAxlePosition), $"{TagAxlePosition}"}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string representation</returns>
		public override string GetName()
		{
			return "AAS Control Status";
		}
	}
}
