/*
 * Represents one Data Transfer packet of the transport protocol: a sequence number followed by
 * seven payload bytes. GetData packs them into an 8-byte frame and SetData splits them back out.
 * In the numbered-field accessors, field 1 is the sequence number and field 2 is the payload.
 */
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;
using System;

namespace EvveTra.Can.J1939.Pgns
{
    /// <summary>
    /// J1939-21:2001 - PG 60160 - Data Transfer (DT)
    /// SPN | Data Bytes |SP Len| Resolution | Data Range | Message Name
    /// ----|-----------:|-----:|:----------:| ----------:| ------------
    /// 198 | byte: 1 | 1 Octets | - |0 - 255 | Sequence number
    /// 199 | byte: 2-8 | 7 Octets | - |0 - 255 | Packetized data
    /// </summary>
    [ParameterGroup(ParameterGroupNumber.IsoTransportProtocolDataTransfer)]
    public class DataTransferPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority => Priority.Lowest;

        public override bool IsSingleFrame => true;

        public byte SequenceNumber { get; set; }
        public byte[] Payload { get; set; } = new byte[7];

        public override byte[] GetData()
        {
            var data = new byte[8];
            data[0] = SequenceNumber;
            // Payload must hold at least 7 bytes, or Array.Copy throws. Bytes past the seventh are
            // ignored.
            Array.Copy(Payload, 0, data, 1, 7);        
            return data;
        }

        public override void SetData(byte[] data)
        {
            SequenceNumber = data[0];
            // Copies into the existing Payload array instead of replacing it, so a caller holding
            // that array sees the new bytes. The data must have at least 8 bytes.
            Array.Copy(data, 1, Payload, 0, 7);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = new KeyValueCollection();
            keyValues.Add("SequenceNumber", $"{SequenceNumber}");
            // The hex string covers all 8 bytes from GetData, so it starts with the sequence
            // number.
            keyValues.Add("Data", $"{StringFormatting.ByteArrayToHexString(GetData(), "")}");
            return keyValues;
        }

        public override string GetName() => "ISO Data Transfer";

        public override int GetFieldSize(int fieldNumber)
        {
            // Sizes are in bits: 8 for the sequence number and 56 for the seven payload bytes, 64
            // in total.
            switch (fieldNumber)
            {
                case 1:
                    return 8;
                case 2:
                    return 56;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        public override object GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return SequenceNumber;
                case 2:
                    return Payload;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            switch (fieldNumber)
            {
                case 1:
                    SequenceNumber = value[0];
                    break;
                case 2:
                    // Stores the caller's array reference as given. GetData later requires it to
                    // hold at least 7 bytes.
                    Payload = value;
                    break;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
            return true;
        }
    }
}
