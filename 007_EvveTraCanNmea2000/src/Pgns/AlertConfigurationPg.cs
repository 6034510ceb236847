/*
 * Encodes and decodes an alert-configuration payload that is sent as more than one frame and
 * always addressed to 0xff. Several fields share bytes: category and type share byte 0, assignment
 * and control share byte 15, and the two periods share byte 16. The 64-bit source NAME takes bytes
 * 5–12. GetData and SetData use the same offsets, and GetKeyValues turns the properties into
 * strings for display.
 */
using EvveTra.Can.J1939;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Nmea2000.Pgns.Alert;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
	[ParameterGroup(ParameterGroupNumber.AlertConfiguration)]
    public class AlertConfigurationPg : J1939ParameterGroupBase
    {
		public AlertType AlertType { get; set; }
		public AlertCategory AlertCategory { get; set; }
		public byte AlertSystem { get; set; }
		public byte AlertSubSystem { get; set; }
		public ushort AlertId { get; set; }
		public UInt64 DataSourceNetworkIdName { get; set; }
		public byte DataSourceInstance { get; set; }
		public byte DataSourceIndex { get; set; }
		public AlertControl AlertControl { get; set; }
		public UserDefinedAlertAssignment UserDefinedAlertAssignment { get; set; }
		public byte RevocationPeriod { get; set; }
		public byte TemporarySilencePeriod { get; set; }
		public byte EscalationPeriod { get; set; }
		public byte NMEAReserverd { get; set; } = 0xff;
		public byte NMEAReserved { get; set; } = 0xff;


		public override bool IsSingleFrame => false;
		public override Priority DefaultPriority => Priority.Control2;
		/// <summary>
		/// 0xFF is the J1939 global address, so this message is broadcast rather than sent to one
		/// node.
		/// </summary>
		public override int DestinationAddress => 0xff;

		/// <summary>
		/// Produces 24 bytes. Category goes in the high nibble of byte 0 and type in the low
		/// nibble, so category 1 with type 2 gives 0x12; type is not masked, so it must fit in four
		/// bits. The NAME is shifted out low byte first into bytes 5–12. Byte 15 forces its top
		/// four bits to 1, puts the assignment in bits 2–3 and the control in bits 0–1: assignment
		/// 1 with control 2 gives 0xF6. Byte 16 holds the silence period in the high nibble and the
		/// revocation period in the low nibble. Byte 17 keeps only the low nibble of the escalation
		/// period, and six zero bytes follow.
		/// </summary>
		public override byte[] GetData()
		{
			return new byte[] {
				(byte)((((byte)AlertCategory) << 4) | ((byte)AlertType)),
				AlertSystem, AlertSubSystem, (byte)AlertId, (byte)(AlertId >> 8),
				(byte)(DataSourceNetworkIdName), (byte)(DataSourceNetworkIdName >> 8), (byte)(DataSourceNetworkIdName >> 16), (byte)(DataSourceNetworkIdName >> 24),
				(byte)(DataSourceNetworkIdName >> 32), (byte)(DataSourceNetworkIdName >> 40), (byte)(DataSourceNetworkIdName >> 48), (byte)(DataSourceNetworkIdName >> 56),
				DataSourceInstance, DataSourceIndex,
				(byte)((0b11110000) | (((byte)UserDefinedAlertAssignment) << 2) | ((byte)AlertControl)),
				(byte)((TemporarySilencePeriod << 4) | (RevocationPeriod & 0b00001111)),
				(byte)(EscalationPeriod & 0b00001111),
				0, 0, 0, 0, 0, 0
			}; ;
		}

		/// <summary>
		/// Needs at least 18 bytes. BitConverter.ToUInt64 reads in host byte order, which matches
		/// the low-byte-first shifts in GetData only on little-endian machines.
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
			AlertControl = (AlertControl)(0b00000011 & data[15]);
			// Masks bits 2–3 and shifts them down, so 0xF6 gives 0x04 >> 2 = 1. The top four bits
			// set by GetData are ignored.
			UserDefinedAlertAssignment = (UserDefinedAlertAssignment)((0b00001100 & data[15]) >> 2);
			RevocationPeriod = (byte)(data[16] & 0b00001111);
			TemporarySilencePeriod = (byte)((data[16] >> 4) & 0b00001111);
			EscalationPeriod = (byte)(data[17] & 0b00001111);
		}

		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection()
			{
				{ nameof(AlertType),                 string.Format( "{0}", AlertType ) },
				{ nameof(AlertCategory),             string.Format( "{0}", AlertCategory ) },
				{ nameof(AlertSystem),               string.Format( "{0}", AlertSystem ) },
				{ nameof(AlertSubSystem),            string.Format( "{0}", AlertSubSystem ) },
				{ nameof(AlertId),                   string.Format( "{0}", AlertId ) },
				{ nameof(DataSourceNetworkIdName),   string.Format( "{0}", DataSourceNetworkIdName ) },
				{ nameof(DataSourceInstance),        string.Format( "{0}", DataSourceInstance ) },
				{ nameof(DataSourceIndex),           string.Format( "{0}", DataSourceIndex ) },
				{ nameof(AlertControl),              string.Format( "{0}", AlertControl ) },
				{ nameof(UserDefinedAlertAssignment),string.Format( "{0}", UserDefinedAlertAssignment ) },
				{ nameof(TemporarySilencePeriod),    string.Format( "{0}", TemporarySilencePeriod ) },
				{ nameof(EscalationPeriod),          string.Format( "{0}", EscalationPeriod ) }
			};
		}
		public override string GetName()
		{
			return "Alert Configuration";
		}

		/// <summary>
		/// An alert configuration reports no instance identifiers, so callers get an empty
		/// sequence.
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
