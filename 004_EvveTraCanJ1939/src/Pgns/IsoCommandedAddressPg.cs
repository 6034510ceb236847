/*
 * Encodes and decodes the ISO Commanded Address message. Bytes 0-7 use the same 64-bit NAME layout
 * as the address claim, and a ninth byte carries the address the named node is told to take.
 * Because 9 bytes exceed one 8-byte CAN frame, the group reports itself as multi-frame. GetNAME
 * and SetNAME convert only the NAME part and keep NewAddress separate, and the numbered accessors
 * add field 11 for the address byte.
 */
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using System;
using System.Text;

namespace EvveTra.Can.J1939.Pgns
{
    /// <summary>
    /// J1939-81:2017 - PG 65240 - ISO Commanded Address
    ///  SPN | Data Bytes |SP Len| Resolution | Data Range | Message Name
    /// -----|-----------:|-----:|:----------:| ----------:| ------------
    /// 2596 | byte 1:3   | 21 bits |   1   | 0  to 2 097 151 | Identity Number
    /// 2597 | byte 4     | 11 bits |   1   |       0  to 2 047 | Manufacturer code -- See J1939/71
    /// 2598 | byte 4     |  3 bits |   1   |       0 to 7 | ECU Instance
    /// 2599 | byte 5     |  5 bits |   1   |       0 to 31 | Function Instance
    /// 2600 | byte 6     |  8 bits |   1   |       0 to 255 | ECU Function
    /// 2779 | byte 7     |    bit 1 |   - | - | Function field
    /// 2601 | byte 7     |  7 bits |   1   | 0 to 127 | Vehicle System
    /// 2602 | byte 8     |  4 bits |   1   | 0 to 15 | Vehicle System Instance
    /// 2603 | byte 8     |  3 bits |   1   | 0 to 7 | Industry Group
    /// 2596 | byte 8     | bit 8 |   1   | 0 to 1 | Arbitrary Address Capable (Self Configurable)*1
    /// 2596 | byte 9     |  8 bits |   1   | 0 to 250 | Preferred Source Address
    /// </summary>
    [ParameterGroup(ParameterGroupNumber.IsoCommandedAddress)]
    public class IsoCommandedAddressPg : J1939ParameterGroupBase
    {
        public int UniqueNumber { get; set; }
        public int ManufacturerCode { get; set; }

        /// <summary>
        /// DeviceInstanceLower = 3 bit
        /// DeviceInstanceUpper = 5 bit
        /// </summary>
        public byte DeviceInstance { get; set; } = 0x01;
        public byte DeviceFunction { get; set; }
        public int NMEAReserved { get; set; }
        public byte DeviceClass { get; set; }
        public byte SystemInstance { get; set; }
        public byte IndustryGroup { get; set; }
        public bool SelfConfigurable { get; set; } = true;
        public byte NewAddress { get; set; }

        public override bool IsSingleFrame => false;

        /// <summary>
        /// 0xFF is the J1939 global address, so the command is broadcast to all nodes.
        /// </summary>
        public override int DestinationAddress => 0xFF;

        public override Priority DefaultPriority => Priority.Lowest;

        public override byte[] GetData()
        {
            var data = new byte[9];
            // Example: UniqueNumber 0x123456 with ManufacturerCode 0x2A5 gives bytes 0x56, 0x34,
            // 0xB2, 0x54. data[2] holds identity bits 16-20 in its low 5 bits and manufacturer
            // bits 0-2 in its top 3 bits, and data[3] holds manufacturer bits 3-10.
            data[0] = (byte)UniqueNumber;
            data[1] = (byte)(UniqueNumber >> 8);
            data[2] = (byte)(((ManufacturerCode & 0b111) << 5) | ((UniqueNumber >> 16) & 0b11111));
            data[3] = (byte)(ManufacturerCode >> 3);
            data[4] = DeviceInstance;
            data[5] = DeviceFunction;
            // DeviceClass fills bits 1-7 and bit 0 stays zero, so NMEAReserved is not written
            // back.
            data[6] = (byte)((DeviceClass << 1));
            // Example: SystemInstance 3, IndustryGroup 4 and SelfConfigurable false give 0x03 |
            // 0x40 = 0x43.
            data[7] = (byte)(SystemInstance & 0b00001111 | (IndustryGroup & 0b111) << 4 | (SelfConfigurable ? 1 : 0) << 7);
            // Byte 8 comes after the NAME, so the NAME conversions below handle it separately.
            data[8] = NewAddress;
            return data;
        }

        public ulong GetNAME()
        {
            // ToUInt64 reads only the first 8 of the 9 bytes, so NewAddress is not part of the
            // returned NAME. Byte order follows the machine, with data[0] least significant on
            // little-endian hosts.
            return BitConverter.ToUInt64(GetData(), 0);
        }

        public void SetNAME(ulong name)
        {
            // SetData reads 9 bytes, so the 8 NAME bytes are padded with the current NewAddress to
            // leave that property unchanged.
            var data = new byte[9];
            Array.Copy(BitConverter.GetBytes(name), data, 8);
            data[8] = NewAddress;
            SetData(data);
        }

        public override void SetData(byte[] data)
        {
            // Needs at least 9 bytes. Only the low 5 bits of data[2] belong to the identity
            // number, so 0x56, 0x34, 0xB2 decode to 0x123456.
            UniqueNumber = ((data[2] & 0b11111) << 16) | data[1] << 8 | data[0];

            // Example: data[3] = 0x54 and data[2] = 0xB2 give (0x54 << 3) | (0xB2 >> 5) = 0x2A0 |
            // 5 = 0x2A5.
            ManufacturerCode = data[3] << 3 | data[2] >> 5;
            DeviceInstance = data[4];
            DeviceFunction = data[5];
            NMEAReserved = data[6] & 0b1;
            DeviceClass = (byte)(data[6] >> 1);
            SystemInstance = (byte)(data[7] & 0b00001111);
            IndustryGroup = (byte)((data[7] >> 4) & 0b111);
            // Bit 7 of byte 7: for 0xA2, 0xA2 >> 7 = 1, so the result is true.
            SelfConfigurable = (data[7] >> 7) > 0;
            NewAddress = data[8];
        }

        public override string GetName() => "ISO Commanded Address";

        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = new KeyValueCollection();
            keyValues.Add("UniqueNumber", $"{UniqueNumber}");
            keyValues.Add("ManufacturerCode", $"{ManufacturerCode}");
            keyValues.Add("DeviceInstance", $"{DeviceInstance}");
            keyValues.Add("DeviceFunction", $"{DeviceFunction}");
            keyValues.Add("DeviceClass", $"{DeviceClass}");
            keyValues.Add("SystemInstance", $"{SystemInstance}");
            keyValues.Add("IndustryGroup", $"{IndustryGroup}");
            keyValues.Add("SelfConfigurable", $"{SelfConfigurable}");
            keyValues.Add("NewAddress", $"{NewAddress}");
            return keyValues;
        }

        /// <summary>
        /// Bit widths in table order. Fields 1-10 add up to the 64 NAME bits, and field 11 adds the
        /// 8-bit address for 72 bits, or 9 bytes.
        /// </summary>
        public override int GetFieldSize(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return 21;
                case 2:
                    return 11;
                case 3:
                    return 3;
                case 4:
                    return 5;
                case 5:
                    return 8;
                case 6:
                    return 1;
                case 7:
                    return 7;
                case 8:
                    return 4;
                case 9:
                    return 3;
                case 10:
                    return 1;
                case 11:
                    return 8;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        public override object GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return UniqueNumber;
                case 2:
                    return ManufacturerCode;
                case 3:
                    return (byte)(DeviceInstance & 0b111);
                case 4:
                    return (byte)(DeviceInstance >> 3);
                case 5:
                    return DeviceFunction;
                case 6:
                    // Field 6 has no backing property and reads as false; SetFieldValue refuses it
                    // by returning false.
                    return false;
                case 7:
                    return DeviceClass;
                case 8:
                    return SystemInstance;
                case 9:
                    return IndustryGroup;
                case 10:
                    return SelfConfigurable;
                case 11:
                    return NewAddress;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        /// <summary>
        /// data must hold three bytes for field 1, two for field 2 and one for the others. A
        /// shorter array throws IndexOutOfRangeException, and an unknown field number throws
        /// ArgumentException.
        /// </summary>
        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            switch (fieldNumber)
            {
                case 1:
                    UniqueNumber = ((data[2] & 0b11111) << 16) | data[1] << 8 | data[0];
                    break;
                case 2:
                    // Takes two bytes, low byte first. GetData keeps only the low 11 bits when it
                    // packs them into bytes 2 and 3.
                    ManufacturerCode = data[1] << 8 | data[0];
                    break;
                case 3:
                    // This replaces the lower 3 bits of DeviceInstance and keeps the upper
                    // instance bits.
                    DeviceInstance = (byte)((DeviceInstance & ~0b111) | (data[0] & 0b111));
                    break;
                case 4:
                    // Example: DeviceInstance 5 with data[0] = 1 gives 5 | 8 = 13, keeping the
                    // lower 3 bits.
                    DeviceInstance = (byte)((DeviceInstance & 0b111) | (data[0] << 3));
                    break;
                case 5:
                    DeviceFunction = data[0];
                    break;
                case 6:
                    return false;
                case 7:
                    DeviceClass = data[0];
                    break;
                case 8:
                    SystemInstance = data[0];
                    break;
                case 9:
                    IndustryGroup = data[0];
                    break;
                case 10:
                    // Only exactly 1 gives true; any other byte, such as 0xFF, gives false.
                    SelfConfigurable = data[0] == 1;
                    break;
                case 11:
                    NewAddress = data[0];
                    break;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }

            return true;
        }
    }
}
