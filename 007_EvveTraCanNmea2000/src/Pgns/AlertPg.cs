/*
 * Encodes and decodes a fixed 28-byte alert payload that is sent as more than one frame. Bytes
 * 0–15 hold the alert identity: packed category and type, system, subsystem, a little-endian id,
 * the 64-bit source NAME, instance, index and occurrence number. Byte 16 packs six status and
 * support flags into bits, bytes 17–24 hold the acknowledging node's NAME, and bytes 25–27 carry
 * condition, threshold, priority and state. SetData reads the same offsets that GetData writes.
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
	[ParameterGroup(ParameterGroupNumber.Alert)]
    public class AlertPg : J1939ParameterGroupBase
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
		public bool TemporarySilenceStatus { get; set; }
		public bool AcknowledgeStatus { get; set; }
		public bool EscalationStatus { get; set; }
		public bool TemporarySilenceSupported { get; set; }
		public bool AcknowledgeSupported { get; set; }
		public bool EscalationSupported { get; set; }

		public UInt64 AcknowledgeSourceNetworkIdName { get; set; }
		public TriggerCondition TriggerCondition { get; set; }
		public TresholdStatus TresholdStatus { get; set; }
		public byte AlertPriority { get; set; }
		public AlertState AlertState { get; set; }
		public byte NMEAReserved { get; set; } = 0xff;

		public override bool IsSingleFrame => false;
		public override Priority DefaultPriority => Priority.Control2;

		public override byte[] GetData()
		{
			// The size is always 28, so every encoded alert has the same length whatever its
			// content.
			var data = new byte[28];
			data[0] = (byte)((((byte)AlertCategory) << 4) | ((byte)AlertType));
			data[1] = AlertSystem;
			data[2] = AlertSubSystem;
			data[3] = (byte)AlertId;
			data[4] = (byte)(AlertId >> 8);
			// BitConverter.GetBytes uses host byte order; on little-endian machines the NAME lands
			// low byte first in bytes 5–12.
			Array.Copy(BitConverter.GetBytes(DataSourceNetworkIdName), 0, data, 5, 8);
			data[13] = DataSourceInstance;
			data[14] = DataSourceIndex;
			data[15] = AlertOccurrenceNumber;

			// When a BitArray is copied to bytes, index 0 becomes the least significant bit.
			// Silence status is bit 0 and escalation support is bit 5, and the two trailing true
			// values set bits 6–7. For example, with only AcknowledgeStatus and
			// AcknowledgeSupported true the byte is 2 + 16 + 64 + 128 = 0xD2.
			var bits = new BitArray(new bool[] {
				TemporarySilenceStatus,
				AcknowledgeStatus,
				EscalationStatus,
				TemporarySilenceSupported,
				AcknowledgeSupported,
				EscalationSupported,
				true, true});
			bits.CopyTo(data, 16);

			Array.Copy(BitConverter.GetBytes(AcknowledgeSourceNetworkIdName), 0, data, 17, 8);
			// Threshold status goes in the high nibble and trigger condition in the low nibble;
			// neither is masked, so each must fit in four bits.
			data[25] = (byte)((((byte)TresholdStatus) << 4) | ((byte)TriggerCondition));
			data[26] = AlertPriority;
			data[27] = (byte)AlertState;
			return data;
		}

		/// <summary>
		/// Needs at least 28 bytes, since it reads up to data[27]. Shorter input throws before all
		/// fields are set, leaving the ones already read updated and the others unchanged.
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
			// Building the BitArray from one byte puts its least significant bit at index 0, which
			// mirrors GetData. Bits 6–7 are not read.
			var bits = new BitArray(new byte[] { data[16] });
			TemporarySilenceStatus = bits[0];
			AcknowledgeStatus = bits[1];
			EscalationStatus = bits[2];
			TemporarySilenceSupported = bits[3];
			AcknowledgeSupported = bits[4];
			EscalationSupported = bits[5];
			AcknowledgeSourceNetworkIdName = BitConverter.ToUInt64(data, 17);
			TriggerCondition = (TriggerCondition)(data[25] & 0b00001111);
			TresholdStatus = (TresholdStatus)(data[25] >> 4);
			AlertPriority = data[26];
			// Casting to an enum does not check the range, so an unlisted byte stays as its raw
			// number inside AlertState.
			AlertState = (AlertState)data[27];
		}
		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection()
			{
				{ nameof(AlertType),                    string.Format( "{0}", AlertType ) },
				{ nameof(AlertCategory),                string.Format( "{0}", AlertCategory ) },
				{ nameof(AlertSystem),                  string.Format( "{0}", AlertSystem ) },
				{ nameof(AlertSubSystem),               string.Format( "{0}", AlertSubSystem ) },
				{ nameof(AlertId),                      string.Format( "{0}", AlertId ) },
				{ nameof(DataSourceNetworkIdName),      string.Format( "{0}", DataSourceNetworkIdName ) },
				{ nameof(DataSourceInstance),           string.Format( "{0}", DataSourceInstance ) },
				{ nameof(DataSourceIndex),              string.Format( "{0}", DataSourceIndex ) },
				{ nameof(AlertOccurrenceNumber),        string.Format( "{0}", AlertOccurrenceNumber ) },
				{ nameof(TemporarySilenceStatus),       string.Format( "{0}", TemporarySilenceStatus ) },
				{ nameof(AcknowledgeStatus),            string.Format( "{0}", AcknowledgeStatus ) },
				{ nameof(EscalationStatus),             string.Format( "{0}", EscalationStatus ) },
				{ nameof(TemporarySilenceSupported),    string.Format( "{0}", TemporarySilenceSupported ) },
				{ nameof(AcknowledgeSupported),         string.Format( "{0}", AcknowledgeSupported ) },
				{ nameof(EscalationSupported),          string.Format( "{0}", EscalationSupported ) },
				{ nameof(AcknowledgeSourceNetworkIdName),string.Format( "{0}", AcknowledgeSourceNetworkIdName ) },
				{ nameof(TriggerCondition),             string.Format( "{0}", TriggerCondition ) },
				{ nameof(TresholdStatus),               string.Format( "{0}", TresholdStatus ) },
				{ nameof(AlertPriority),                string.Format( "{0}", AlertPriority ) },
				{ nameof(AlertState),                   string.Format( "{0}", AlertState ) }
			};
		}
		public override string GetName()
		{
			return "Alert";
		}

		/// <summary>
		/// No instance identifiers are reported for this group.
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
