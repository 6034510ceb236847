/*
 * Encodes and decodes the ISO Address Claim, whose 8 data bytes form the 64-bit NAME of a node.
 * GetData packs the identity fields into bit positions that cross byte boundaries, and SetData
 * reverses that packing. GetNAME and SetNAME reuse these two methods to convert to and from a
 * single ulong. The numbered-field accessors expose ten sub-fields whose bit widths add up to 64,
 * with the DeviceInstance byte split into a 3-bit field and a 5-bit field.
 */
using EvveTra.Can.Messaging;
using System;
using System.Text;

namespace EvveTra.Can.J1939.Pgns
{
    /// <summary>
    /// J1939-81:2017 - PG 60928 - ISO Address Claim
    ///  SPN | Data Bytes |SP Len| Resolution | Data Range | Message Name
    /// -----|-----------:|-----:|:----------:| ----------:| ------------
    /// 2596 | byte 1:3   | 21 bits | 1 | 0  to 2 097 151 | Identity Number
    /// 2597 | byte 4     | 11 bits | 1 | 0  to 2 047 | Manufacturer code -- See J1939/71
    /// 2598 | byte 4     | 3 bits | 1 | 0 to 7 | ECU Instance
    /// 2599 | byte 5     | 5 bits | 1 | 0 to 31 | Function Instance
    /// 2600 | byte 6     | 8 bits | 1 | 0 to 255 | ECU Function
    /// 2779 | byte 7     | bit 1 | - | - | Function field
    /// 2601 | byte 7     | 7 bits | 1 | 0 to 127 | Vehicle System
    /// 2602 | byte 8     | 4 bits | 1 | 0 to 15 | Vehicle System Instance
    /// 2603 | byte 8     | 3 bits | 1 | 0 to 7 | Industry Group
    /// 2596 | byte 8     | bit 8 | 1 | 0 to 1 | Arbitrary Address Capable (Self Configurable)*1
    /// </summary>
    [ParameterGroup(ParameterGroupNumber.IsoAddressClaim)]
    public class IsoAddressClaimPg : J1939ParameterGroupBase
    {
        public const int CommonParameterGroupNumber = (int)ParameterGroupNumber.IsoAddressClaim;

        public int UniqueNumber { get; set; }
        public int ManufacturerCode { get; set; }

        /// <summary>
        /// DeviceInstanceLower = 3 bit
        /// DeviceInstanceUpper = 5 bit
        /// </summary>
        public byte DeviceInstance { get; set; } = 1;
        public byte DeviceFunction { get; set; }
        public int NMEAReserved { get; set; }
        public byte DeviceClass { get; set; }
        public byte SystemInstance { get; set; }
        public byte IndustryGroup { get; set; }
        public bool SelfConfigurable { get; set; } = true;

        public override bool IsSingleFrame => true;

        /// <summary>
        /// 0xFF is the J1939 global address, so the claim goes to all nodes.
        /// </summary>
        public override int DestinationAddress => 0xFF;

        public override Priority DefaultPriority => Priority.Lowest;

        public override byte[] GetData()
        {
            var data = new byte[8];
            // Example: UniqueNumber 0x123456 with ManufacturerCode 0x2A5 gives data[0]=0x56 and
            // data[1]=0x34. data[2]=0xB2 holds manufacturer bits 0-2 (0b101) in its top 3 bits and
            // identity bits 16-20 (0x12) in its low 5 bits. data[3]=0x54 holds manufacturer bits
            // 3-10. Identity bits above the 21st are dropped.
            data[0] = (byte)UniqueNumber;
            data[1] = (byte)(UniqueNumber >> 8);
            data[2] = (byte)(((ManufacturerCode & 0b111) << 5) | ((UniqueNumber >> 16) & 0b11111));
            data[3] = (byte)(ManufacturerCode >> 3);
            data[4] = DeviceInstance;
            data[5] = DeviceFunction;
            // DeviceClass fills bits 1-7 and bit 0 stays zero, so only the low 7 bits of
            // DeviceClass are kept.
            data[6] = (byte)((DeviceClass << 1));
            // Example: SystemInstance 2, IndustryGroup 2 and SelfConfigurable true give 0x02 |
            // 0x20 | 0x80 = 0xA2.
            data[7] = (byte)(SystemInstance & 0b00001111 | (IndustryGroup & 0b111) << 4 | (SelfConfigurable ? 1 : 0) << 7);
            return data;
        }

        public ulong GetNAME()
        {
            // BitConverter uses the machine's byte order, so on a little-endian machine data[0]
            // becomes the least significant byte of the NAME.
            return BitConverter.ToUInt64(GetData(), 0);
        }

        public void SetNAME(ulong name)
        {
            // The inverse of GetNAME under the same byte order. Every property, including
            // NMEAReserved, is overwritten from the 8 bytes.
            SetData(BitConverter.GetBytes(name));
        }

        public override void SetData(byte[] data)
        {
            // Needs at least 8 bytes. Only the low 5 bits of data[2] belong to the identity
            // number, so 0x56, 0x34, 0xB2 decode to 0x123456.
            UniqueNumber = ((data[2] & 0b11111) << 16) | data[1] << 8 | data[0];

            // Takes the upper 8 bits from data[3] and the low 3 bits from the top of data[2]:
            // (0x54 << 3) | (0xB2 >> 5) = 0x2A0 | 5 = 0x2A5.
            ManufacturerCode = data[3] << 3 | data[2] >> 5;
            DeviceInstance = data[4];
            DeviceFunction = data[5];
            // Bit 0 of byte 6, which GetData always writes as zero.
            NMEAReserved = data[6] & 0b1;
            DeviceClass = (byte)(data[6] >> 1);
            SystemInstance = (byte)(data[7] & 0b00001111);
            IndustryGroup = (byte)((data[7] >> 4) & 0b111);
            SelfConfigurable = (data[7] >> 7) > 0;
        }

        public override string GetName() =>  "ISO Address Claim";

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
            return keyValues;
        }

        /// <summary>
        /// Sizes are in bits and follow the order of the table above; together they cover the 64
        /// bits of the NAME.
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
                    return (byte)(DeviceInstance & 0x07);
                case 4:
                    // This returns the upper 5 bits of DeviceInstance; field 3 returns the low 3.
                    return (byte)(DeviceInstance >> 3);
                case 5:
                    return DeviceFunction;
                case 6:
                    // Field 6 has no backing property and always reads as false.
                    return false;
                case 7:
                    return DeviceClass;
                case 8:
                    return SystemInstance;
                case 9:
                    return IndustryGroup;
                case 10:
                    return SelfConfigurable;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }
        }

        /// <summary>
        /// Each case reads only the leading bytes of data that its field needs: three for field 1,
        /// two for field 2 and one for the others. A shorter array throws IndexOutOfRangeException.
        /// Field 6 is not writable, so that case returns false.
        /// </summary>
        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            switch (fieldNumber)
            {
                case 1:
                    UniqueNumber = ((data[2] & 0b11111) << 16) | data[1] << 8 | data[0];
                    break;
                case 2:
                    // Takes two bytes, low byte first. Only the low 11 bits reach the encoded
                    // frame through GetData.
                    ManufacturerCode = data[1] << 8 | data[0];
                    break;
                case 3:
                    // The lower 3 bits of the device instance; field 4 holds the upper 5.
                    DeviceInstance = (byte)((DeviceInstance & 0xF8) | (data[0] & 0x07));
                    break;
                case 4:
                    // Example: DeviceInstance 1 with data[0] = 2 gives 1 | (2 << 3) = 17, keeping
                    // the lower 3 bits.
                    DeviceInstance = (byte)((DeviceInstance & 0x07) | (data[0] << 3));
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
                    // Only exactly 1 sets true; 0xFF, for example, gives false.
                    SelfConfigurable = data[0] == 1;
                    break;
                default:
                    throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }

            return true;
        }
    }
}
