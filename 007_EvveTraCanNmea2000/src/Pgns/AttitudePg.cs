/*
 * Encodes and decodes an eight-byte, single-frame attitude message: a sequence byte, then yaw,
 * pitch and roll as raw 16-bit little-endian counts, then a reserved byte defaulting to 0xff. No
 * scaling is applied, so the properties hold the counts exactly as sent. SetData reads back the
 * same positions that GetData writes.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns
{
	[ParameterGroup(127257)]
    public class AttitudePg : J1939ParameterGroupBase
    {
		public byte SequenceId { get; set; }
		public UInt16 Yaw { get; set; }
		public UInt16 Pitch { get; set; }
		public UInt16 Roll { get; set; }
		public byte NmeaReserved { get; set; } = 0xff;

		public override Priority DefaultPriority { get; } = Priority.Other3;
		public override bool IsSingleFrame { get; } = true;

		public override byte[] GetData()
		{
			// Each angle is written low byte first, and the reserved byte goes out last at index
			// 7.
			return new[] { SequenceId, (byte)Yaw, (byte)(Yaw >> 8), (byte)Pitch, (byte)(Pitch >> 8), (byte)Roll, (byte)(Roll >> 8), NmeaReserved };
		}

		/// <summary>
		/// Needs at least seven bytes. Byte 7 is not read, so NmeaReserved keeps its current value.
		/// </summary>
		public override void SetData(byte[] data)
		{
			SequenceId = data[0];
			Yaw = (UInt16)((data[2] << 8) | data[1]);
			Pitch = (UInt16)((data[4] << 8) | data[3]);
			Roll = (UInt16)((data[6] << 8) | data[5]);
		}

		public override int GetFieldSize(int fieldNumber)
		{
			throw new NotImplementedException();
		}

		public override object GetFieldValue(int fieldNumber)
		{
			throw new NotImplementedException();
		}

		public override bool SetFieldValue(int fieldNumber, byte[] value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The angles are shown as raw counts followed by fixed unit text, with no conversion to
		/// radians.
		/// </summary>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection()
			{
				{ nameof(SequenceId),    string.Format( "{0}", SequenceId ) },
				{ nameof(Yaw),           string.Format( "{0}1x10E-4 rad", Yaw ) },
				{ nameof(Pitch),         string.Format( "{0}1x10E-4 rad", Pitch ) },
				{ nameof(Roll),          string.Format( "{0}1x10E-4 rad", Roll ) },
				{ nameof(NmeaReserved),  string.Format( "{0}", NmeaReserved ) }
			};
		}
		public override string GetName()
		{
			return "Attitude";
		}
	}
}
