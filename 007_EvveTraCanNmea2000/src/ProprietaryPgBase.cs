/*
 * Base for proprietary parameter groups; it handles the two-byte header that packs an 11-bit
 * manufacturer code, a 2-bit reserved field and a 3-bit industry group. GetData and SetData
 * delegate to the virtual ToBytes and Populate, so an override can add fields after the header.
 * Populate returns the number of header bytes consumed, which tells an override where its own
 * fields start. The field-number methods describe the same three header fields with sizes in bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000
{


    public abstract class ProprietaryPgBase : J1939ParameterGroupBase
    {
        /// <summary>
        /// Getter-only with an initializer, so it stays 3 and fills bits 3-4 of the second header
        /// byte with ones.
        /// </summary>
        public ushort Reserved { get; } = 3;

        /// <summary>
        /// Starts at 4; only Populate and SetFieldValue change it.
        /// </summary>
        public byte IndustryGroup { get; private set; } = 4;

        private readonly int _headerDataSize = 2;

        public ushort ManufacturerCode { get; set; }

        public override Priority DefaultPriority => Priority.Lower;

        public override byte[] GetData()
        {
            return ToBytes().ToArray();
        }

        public override void SetData(byte[] data)
        {
            Populate(data);
        }

        protected virtual IEnumerable<byte> ToBytes()
        {
            // The second byte holds the industry group in bits 5-7, the reserved field in bits 3-4
            // and code bits 8-10 in bits 0-2. Code 0x123 with group 4 yields bytes 0x23 and 0x99.
            return new byte[]
                       {
                           (byte) ManufacturerCode,
                           (byte) ((IndustryGroup << 5) | (Reserved << 3) | (ManufacturerCode  >> 8))
                       };
        }

        protected virtual int Populate(byte[] data)
        {
            // Bits 0-2 of byte 1 are the top of the 11-bit code, so bytes 0x23 and 0x99 give code
            // 0x123 and industry group 4.
            ManufacturerCode = (ushort) (((data[1] & 0x07) << 8) | data[0]);
            IndustryGroup = (byte) (data[1] >> 5);
            // The reserved bits are skipped; Reserved keeps 3 whatever arrives in them.
            return _headerDataSize;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"ManufacturerCode", $"{ManufacturerCode}"},
                {"IndustryGroup", $"{IndustryGroup}"},
            };
        }

        public override int GetFieldSize(int fieldNumber)
        {
            // Sizes are in bits: 11 + 2 + 3 = 16, the two header bytes.
            switch (fieldNumber)
            {
                case 1:
                    return 11;
                case 2:
                    return 2; // Reserved
                case 3:
                    return 3; // Industry Code
            }
            throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
        }

        public override object GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return ManufacturerCode;
                case 2:
                    return Reserved;
                case 3: 
                    return IndustryGroup;
            }
            throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
        }

        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            switch (fieldNumber)
            {
                case 0:
                    ManufacturerCode = (ushort) (((data[1] & 0x07) << 8) | data[0]);
                    return true;
                case 2:
                    return true; // Reserved
                case 3:
                    // Shifts by 5 as in the header, so the byte passed is the whole second header
                    // byte, not a bare group number.
                    IndustryGroup = (byte) (data[0] >> 5);
                    return true;
            }
            return false;
        }
    }
}
