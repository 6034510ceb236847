/*
 * Serializes a fixed 134-byte product information record. The record holds two 16-bit
 * little-endian numbers, four 32-byte ASCII text slots and two single-byte values. GetData and
 * SetData use the same offsets. Add32BytesString truncates or pads text with 0xFF to fill its
 * slot, and GetString cuts a slot at its first 0x00 or 0xFF byte. Fields 1 to 8 of the field
 * accessors follow the record order.
 */
using System;
using System.Linq;
using System.Text;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns {
	[ParameterGroup(ParameterGroupNumber.ProductInformation)]
	public class ProductInformationPg : J1939ParameterGroupBase {
		public const int CommonParameterGroupNumber = (int)ParameterGroupNumber.ProductInformation;

		public override bool IsSingleFrame { get { return false; } }

		/// <summary>
		/// Destination is fixed at 255, whatever the base class would otherwise give.
		/// </summary>
		public override int DestinationAddress { get { return 255; } }

		public override Priority DefaultPriority { get { return Priority.DefaultProprietary; } }

		public int DatabaseVersion { get; set; }
		public int ProductCode { get; set; }
		public string ModelId { get; set; }
		public string SoftwareVersion { get; set; }
		public string ModelVersion { get; set; }
		public string ModelSerialCode { get; set; }
		/// <summary>
		/// CertificationLevel and LoadEquivalency keep these defaults (2 and 50) unless they are
		/// set or decoded.
		/// </summary>
		public byte CertificationLevel { get; set; } = 2;
		public byte LoadEquivalency { get; set; } = 50;

		public override byte[] GetData()
		{
			// Layout: bytes 0–1 DatabaseVersion, 2–3 ProductCode, then 32-byte slots at 4, 36, 68
			// and 100, then byte 132 CertificationLevel and byte 133 LoadEquivalency.
			var data = new byte[134];
			// Only the low 16 bits are written, so 70000 (0x11170) goes out as 0x70, 0x11.
			data[0] = (byte) (DatabaseVersion & 0xFF);
			data[1] = (byte)((DatabaseVersion >> 8) & 0xFF);
			data[2] = (byte) (ProductCode & 0xFF);
			data[3] = (byte) ((ProductCode >> 8) & 0xFF);
			Add32BytesString(data, 4, ModelId);
			Add32BytesString(data, 36, SoftwareVersion);
			Add32BytesString(data, 68, ModelVersion);
			Add32BytesString(data, 100, ModelSerialCode);
			data[132] = CertificationLevel;
			data[133] = LoadEquivalency;
			return data;
		}

		public override void SetData(byte[] data)
		{
			// Reading bytes 132 and 133 requires at least 134 bytes of input, or the indexer
			// throws.
			DatabaseVersion = (data[1] << 8) | data[0];
			ProductCode = (data[3] << 8) | data[2];
			ModelId = GetString(data, 4);
			SoftwareVersion = GetString(data, 36);
			ModelVersion = GetString(data, 68);
			ModelSerialCode = GetString(data, 100);
			CertificationLevel = data[132];
			LoadEquivalency = data[133];
		}

		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(DatabaseVersion), $"{DatabaseVersion}"},
				{nameof(ProductCode), $"{ProductCode}"},
				{nameof(ModelId), ModelId},
				{nameof(SoftwareVersion), SoftwareVersion},
				{nameof(ModelVersion), ModelVersion},
				{nameof(ModelSerialCode), ModelSerialCode ?? ""},
				{nameof(CertificationLevel), $"{CertificationLevel}"},
				{nameof(LoadEquivalency), $"{LoadEquivalency}"},
			};
		}

		public override string GetName()
		{
			return "Product Information";
		}

		/// <summary>
		/// Writes ASCII bytes into a 32-byte slot and pads the remainder with 0xFF. For example,
		/// "ABC" at offset 4 fills bytes 4–6 and sets bytes 7–35 to 0xFF. Null is written like an
		/// empty string, giving 32 bytes of 0xFF, and text longer than 32 bytes is cut off.
		/// </summary>
		private void Add32BytesString(byte[] data, int startIndex, string content)
		{
			var max = startIndex + 32;
			var index = startIndex;
			foreach (var b in Encoding.ASCII.GetBytes(content ?? ""))
			{
				data[index] = b;
				index ++;
				// The slot is full, so no padding is needed.
				if (index >= max)
				{
					return;
				}
			}

			// The loop only counts; the writes go through index, which continues from where the
			// text ended.
			for (var i = index; i < max; i++)
			{
				data[index] = 0xFF;
				index ++;
			}
		}

		/// <summary>
		/// Reads up to 32 bytes from startIndex and stops before the earliest 0x00 or 0xFF. For
		/// example, 'A','B',0xFF,... gives indexOf0=-1 and indexOfFF=2, so the result is "AB". If
		/// neither byte occurs, index is set past 32, and Take returns the whole slot.
		/// </summary>
		private string GetString(byte[] data, int startIndex)
		{
			var characters = data.ToList().Skip(startIndex).Take(32).ToList();
			var indexOf0 = characters.IndexOf(0x00);
			var indexOfFF = characters.IndexOf(0xFF);
			var index = indexOf0 == -1 ? indexOfFF : indexOf0;
			if (indexOf0 != -1 && indexOfFF != -1)
			{
				index = Math.Min(indexOf0, indexOfFF);
			} else if (index == -1 && indexOfFF == -1)
			{
				index = startIndex + 32;
			}
			return Encoding.ASCII.GetString(characters.Take(index).ToArray());
		}

		public override int GetFieldSize(int fieldNumber)
		{
			switch (fieldNumber)
			{
				case 1: return 16;
				case 2: return 16;
				// Text field sizes follow the current string length, e.g. "V1.2" gives 32 bits,
				// rather than the 256-bit slot used on the wire.
				case 3: return ModelId.Length * 8;
				case 4: return SoftwareVersion.Length * 8;
				case 5: return ModelVersion.Length * 8;
				case 6: return ModelSerialCode.Length * 8;
				case 7: return 8;
				case 8: return 8;
				default: throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
			}
		}

		public override object GetFieldValue(int fieldNumber)
		{
			switch (fieldNumber)
			{
				case 1: return DatabaseVersion;
				case 2: return ProductCode;
				case 3: return ModelId;
				case 4: return SoftwareVersion;
				case 5: return ModelVersion;
				case 6: return ModelSerialCode;
				case 7: return CertificationLevel;
				case 8: return LoadEquivalency;
				default: throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
			}
		}

		/// <summary>
		/// Sets a field from commanded bytes: numbers least significant byte first, text as ASCII.
		/// Returns false for any other field number.
		/// </summary>
		public override bool SetFieldValue(int fieldNumber, byte[] data)
		{
			switch (fieldNumber)
			{
				case 1: DatabaseVersion = (data[1] << 8) | data[0]; return true;
				case 2: ProductCode = (data[1] << 8) | data[0]; return true;
				case 3: ModelId = Encoding.ASCII.GetString(data); return true;
				case 4: SoftwareVersion = Encoding.ASCII.GetString(data); return true;
				case 5: ModelVersion = Encoding.ASCII.GetString(data); return true;
				case 6: ModelSerialCode = Encoding.ASCII.GetString(data); return true;
				case 7: CertificationLevel = data[0]; return true;
				case 8: LoadEquivalency = data[0]; return true;
				default: return false;
			}
		}
	}
}
