/*
 * Single-frame ISO acknowledgement, sent at priority six. It carries a control byte, a group
 * function value and the PGN being acknowledged. GetData and SetData use fixed byte positions: 0
 * for the control byte, 1 for the group function value, 0xFF in 2 to 4, and the PGN in 5 to 7, low
 * byte first. The field accessors expose the same content as fields 1 to 4, with sizes given in
 * bits.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939.Pgns.Acknowledgement;

namespace EvveTra.Can.J1939.Pgns
{
    [ParameterGroup(ParameterGroupNumber.IsoAcknowledgment)]
    public class IsoAcknowledgmentPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Defaults to all ones unless it is set or read from data.
        /// </summary>
        public byte GroupFunctionValue { get; set; } = 0b11111111;
        public AckStatus ControlByte { get; set; }

        public int RequestedPgn { get; set; } 
        /// <summary>
        /// A constant; it is readable as field 3 but never written by GetData or SetFieldValue.
        /// </summary>
        public uint NmeaReserved => 0b1111111111111111;
        
        public override bool IsSingleFrame => true;
        public override Priority DefaultPriority => Priority.Six;

        public override byte[] GetData() => 
            new byte[]
            {
                (byte)ControlByte,
                GroupFunctionValue,
                0xFF, 0xFF, 0xFF, //3 byte reserved, 
                (byte)RequestedPgn, (byte)(RequestedPgn >> 8), (byte)(RequestedPgn >> 16)            
            };

        public override void SetData(byte[] data)
        {
            ControlByte = (AckStatus) data[0];
            GroupFunctionValue = data[1];
            RequestedPgn = (((data[7] << 16) | data[6] << 8) | data[5]);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var collection = new KeyValueCollection();
            collection.Add("ControlByte", $"{ControlByte}");
            collection.Add("GroupFunctionValue", $"{GroupFunctionValue}");
            collection.Add("RequestedPgn", $"{RequestedPgn}");
            return collection;
        }

        public override string GetName() => "ISO Acknowledgment";

        public override int GetFieldSize(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return 8; //ControlByte
                case 2:
                    return 8; //GroupFunctionValue
                case 3:
                    return 24; //NmeaReserved
                case 4:
                    return 24; //RequestedPgn
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }
        public override object GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return ControlByte;
                case 2:
                    return GroupFunctionValue;
                case 3:
                    return NmeaReserved;
                case 4:
                    return RequestedPgn;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }
        /// <summary>
        /// Each value starts at index 0 of data, and the PGN is taken from data[0..2], low byte
        /// first. Field 3 cannot be set and throws like an unknown number; every accepted field
        /// returns true.
        /// </summary>
        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            switch (fieldNumber)
            {
                case 1:
                    ControlByte = (AckStatus) data[0];
                    break;
                case 2:
                    GroupFunctionValue = data[0];
                    break;
                case 4:
                    RequestedPgn = (((data[2] << 16) | data[1] << 8) | data[0]);
                    break;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }

            return true;
        }
    }
}
