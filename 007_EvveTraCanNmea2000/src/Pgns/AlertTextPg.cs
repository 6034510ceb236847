/*
 * Encodes and decodes an alert-text payload of variable length that is sent as more than one frame
 * and addressed to 0xff. It starts with the same 16-byte alert identity as the other alert
 * messages, followed by a language byte at 16. After that come two text fields, description and
 * then location, each written as a length byte, a type byte and the characters. GetData builds the
 * payload in a large buffer and trims it to what was written. SetData walks the same fields and
 * clamps each declared length to the bytes actually received.
 */
using EvveTra.Can.J1939;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvveTra.Can.Nmea2000.Pgns.Alert;
using EvveTra.Can.Messaging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Nmea2000.Pgns
{
	[ParameterGroup(ParameterGroupNumber.AlertText)]
    public class AlertTextPg : J1939ParameterGroupBase
    {
		public AlertType AlertType { get; set; }
		public AlertCategory AlertCategory { get; set; }
		public byte AlertSystem { get; set; }
		public byte AlertSubSystem { get; set; }
		public ushort AlertId { get; set; }
		public UInt64 DataSourceNetworkIdName { get; set; }
		public byte DataSourceInstance { get; set; }
		public byte DataSourceIndex { get; set; }
		public byte AlertOccurrenceNumber { get; set; }
		public UInt64 AcknowledgeSourceNetworkIdName { get; set; }
		public byte LanguageId { get; set; }
		public string AlertTextDescription { get; set; }
		public string AlertTextLocation { get; set; }
		public byte NMEAReserved { get; set; } = 0xff;
		public override bool IsSingleFrame => false;
		public override Priority DefaultPriority => Priority.Control2;
		public override int DestinationAddress => 0xff;

		public override byte[] GetData()
		{
			// A 1024-byte scratch buffer holds the payload until its final length is known; the
			// text must fit inside it.
			var data = new byte[1024];
			data[0] = (byte)((((byte)AlertCategory) << 4) | ((byte)AlertType));
			data[1] = AlertSystem;
			data[2] = AlertSubSystem;
			data[3] = (byte)AlertId;
			data[4] = (byte)(AlertId >> 8);
			Array.Copy(BitConverter.GetBytes(DataSourceNetworkIdName), 0, data, 5, 8);
			data[13] = DataSourceInstance;
			data[14] = DataSourceIndex;
			data[15] = AlertOccurrenceNumber;
			Array.Copy(BitConverter.GetBytes(AcknowledgeSourceNetworkIdName), 0, data, 16, 8);
			// The language byte sits at 16 and the text fields start at 17, the same offsets
			// SetData reads.
			data[16] = LanguageId;
			var index = 17;
			// Encoding.ASCII throws on a null string, so both texts must be set before encoding.
			// Characters outside ASCII come out as '?'.
			var textDescription = Encoding.ASCII.GetBytes(AlertTextDescription);
			var textLocation = Encoding.ASCII.GetBytes(AlertTextLocation);
			// The length byte counts itself and the type byte, so "Bilge" (5 bytes) is written as
			// 0x07, 0x01 and then five characters. 2 + length must fit in a byte.
			data[index] = (byte)(2 + textDescription.Length);
			data[index + 1] = 0x01;
			textDescription.CopyTo(data, index + 2);
			index = index + 2 + textDescription.Length;
			data[index] = (byte)(2 + textLocation.Length);
			data[index + 1] = 0x01;
			textLocation.CopyTo(data, index + 2);
			index = index + 2 + textLocation.Length;
			// Trims to the bytes written. For example, "Bilge" and "Aft" give 17 + 7 + 5 = 29
			// bytes.
			return data.Take(index).ToArray();
		}

		public override void SetData(byte[] data)
		{
			AlertType = (AlertType)(data[0] & 0b00001111);
			AlertCategory = (AlertCategory)(data[0] >> 4);
			AlertSystem = data[1];
			AlertSubSystem = data[2];
			AlertId = (ushort)((data[4] << 8) | data[3]);
			DataSourceNetworkIdName = BitConverter.ToUInt64(data, 5);
			DataSourceInstance = data[13];
			DataSourceIndex = data[14];
			AlertOccurrenceNumber = data[15];
			LanguageId = data[16];
			var index = 17;

			// ref: 1.4.8.2.4 Alert Text Description field
			// first byte denotes the length, including the length of the length field and tell us if the data is in Unicode(2) or ASCII(1) format
			var length = 0;
			var dataType = (byte)0;
			// Both the length byte and the type byte must be present; otherwise the text is empty
			// and length stays 0.
			if (index + 1 < data.Length)
			{
				// The text length is the declared length minus 2, capped at the bytes remaining
				// and never below 0. For example, with 24 bytes, index 17 and a length byte of 7
				// this gives min(5, 5) = 5, while a length byte of 1 gives 0.
				length = Math.Max(0, Math.Min(data[index] - 2, data.Length - index - 2));
				dataType = data[index + 1];
				// Type 0x01 is decoded as ASCII; any other type byte is decoded as UTF-16
				// little-endian through Encoding.Unicode.
				AlertTextDescription = dataType == 0x1 ? Encoding.ASCII.GetString(data.Skip(index + 2).Take(length).ToArray()) : Encoding.Unicode.GetString(data.Skip(index + 2).Take(length).ToArray());
			}
			else
			{
				AlertTextDescription = string.Empty;
			}
			// Moves past the two header bytes and the clamped length, not the declared one. When
			// the description was missing, this still steps over two bytes.
			index = index + length + 2;

			// ref: 1.4.8.2.5 Alert Text Location
			if (index + 1 < data.Length)
			{
				// The location uses the same guard and clamping as the description, starting from
				// the updated index.
				length = Math.Max(0, Math.Min(data[index] - 2, data.Length - index - 2));
				dataType = data[index + 1];
				AlertTextLocation = dataType == 0x1 ? Encoding.ASCII.GetString(data.Skip(index + 2).Take((int)length).ToArray()) : Encoding.Unicode.GetString(data.Skip(index + 2).Take((int)length).ToArray());
			}
			else
			{
				AlertTextLocation = string.Empty;
			}
		}

		/// <summary>
		/// A null text is shown as an empty string, so these entries never carry null.
		/// </summary>
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection()
			{
				{ nameof(AlertType),                     string.Format( "{0}", AlertType ) },
				{ nameof(AlertCategory),                 string.Format( "{0}", AlertCategory ) },
				{ nameof(AlertSystem),                   string.Format( "{0}", AlertSystem ) },
				{ nameof(AlertSubSystem),                string.Format( "{0}", AlertSubSystem ) },
				{ nameof(AlertId),                       string.Format( "{0}", AlertId ) },
				{ nameof(DataSourceNetworkIdName),       string.Format( "{0}", DataSourceNetworkIdName ) },
				{ nameof(DataSourceInstance),            string.Format( "{0}", DataSourceInstance ) },
				{ nameof(DataSourceIndex),               string.Format( "{0}", DataSourceIndex ) },
				{ nameof(AlertOccurrenceNumber),         string.Format( "{0}", AlertOccurrenceNumber ) },
				{ nameof(AcknowledgeSourceNetworkIdName),string.Format( "{0}", AcknowledgeSourceNetworkIdName ) },
				{ nameof(LanguageId),                    string.Format( "{0}", LanguageId ) },
				{ nameof(AlertTextDescription),          AlertTextDescription ?? "" },
				{ nameof(AlertTextLocation),             AlertTextLocation ?? "" },
			};
		}
		public override string GetName()
		{
			return "Alert Text";
		}
		public override IEnumerable<string> GetInstanceIds()
		{
			return Enumerable.Empty<string>();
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
	}
}
