/*
 * Encodes and decodes a fixed 25-byte alert response that is sent as more than one frame and
 * always addressed to 0xff. Bytes 0–15 carry the same alert identity layout as the alert message:
 * packed category and type, system, subsystem, a little-endian id, the source NAME, instance,
 * index and occurrence number. Bytes 16–23 hold the acknowledging node's NAME, and byte 24 holds
 * the two-bit response command. GetData and SetData use the same offsets in opposite directions.
 */
using EvveTra.Can.J1939;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvveTra.Can.Nmea2000.Pgns.Alert;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
	[ParameterGroup(ParameterGroupNumber.AlertResponse)]
    public class AlertResponsePg : J1939ParameterGroupBase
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
		public ResponseCommand ResponseCommand { get; set; }
		public byte NMEAReserved { get; set; } = 0xff;
		public byte NMEAReserverd { get; set; } = 0xff;

		public override bool IsSingleFrame => false;
		public override Priority DefaultPriority => Priority.Control2;
		public override int DestinationAddress => 0xff;

		public override byte[] GetData()
		{
			// Byte 0 puts category in the high nibble and type in the low nibble. The two NAMEs
			// are copied with BitConverter, so their byte order follows the host.
			var data = new byte[25];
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
			// The top six bits are forced to 1 and the command fills the low two, so command 1
			// gives 0xFD. The command is not masked and must fit in two bits.
			data[24] = (byte)(0b11111100 | ((byte)ResponseCommand));
			return data;
		}

		/// <summary>
		/// Needs at least 25 bytes, since the last read is data[24].
		/// </summary>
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
			AcknowledgeSourceNetworkIdName = BitConverter.ToUInt64(data, 16);
			// Only the low two bits are kept, so the six padding bits set by GetData do not leak
			// into the command.
			ResponseCommand = (ResponseCommand)(data[24] & 0b00000011);
		}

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
				{ nameof(ResponseCommand),               string.Format( "{0}", ResponseCommand ) }
			};
		}
		public override string GetName()
		{
			return "Alert Response";
		}
		/// <summary>
		/// No instance identifiers are reported for alert responses.
		/// </summary>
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
