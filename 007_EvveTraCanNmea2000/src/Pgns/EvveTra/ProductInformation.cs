/*
 * Parses and serializes two fixed-layout binary parts that describe a device. The first holds
 * program and bootloader address ranges, validity markers, and either a short hardware block or a
 * longer block with free text and CAN settings. The second holds PCB revisions and a production
 * number. Each part's Populate reads fields at fixed offsets from a start index and returns the
 * start index plus the part's Size field, so a caller can chain parts through one buffer; ToBytes
 * writes the fields back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class InformationExchangePart
    {
        public UInt32 UserProgramStartAddress { get; set; } 
        public UInt32 UserProgramEndAddress { get; set; } 
        public UInt32 PrimaryBootloaderStartAddress { get; set; } 
        public UInt32 PrimaryBootloaderEndAddress { get; set; } 
        public UInt32 SecondaryBootloaderStartAddress { get; set; } 
        public UInt32 SecondaryBootloaderEndAddress { get; set; } 
        public UInt16 UserProgramValid { get; set; } 
        /// <summary>
        /// True only when the stored word equals the fixed marker below; any other value, 0
        /// included, counts as invalid. The two bootloader flags work the same way, each with its
        /// own marker.
        /// </summary>
        public bool IsUserProgramValid => UserProgramValid == _userProgramValidValue;
        const UInt16 _userProgramValidValue = 0x5555;
        
        public UInt16 PrimaryBootloaderValid { get; set; } 
        public bool IsPrimaryBootloaderValid => PrimaryBootloaderValid == _primaryBootloaderValidValue;
        const UInt16 _primaryBootloaderValidValue = 0x6666;
        public UInt16 SecondaryBootloaderValid { get; set; } 
        public bool IsSecondaryBootloaderValid => SecondaryBootloaderValid == _secondaryBootloaderValidValue;
        const UInt16 _secondaryBootloaderValidValue = 0x7777;
        
        public UInt16 Version { get; set; } 
        /// <summary>
        /// The default 0x58 = 88 bytes matches the layout ToBytes writes: 36 header bytes, 32 text
        /// bytes, 10 CAN bytes, a 2-byte prescaler and two 4-byte words.
        /// </summary>
        public UInt32 Size { get; set; } = 0x58;
        public string FreeTextBlock { get; set; } 
        public Byte CanTtcm { get; set; } 
        public Byte CanAbom { get; set; } 
        public Byte CanAwum { get; set; } 
        public Byte CanNart { get; set; } 
        public Byte CanRflm { get; set; } 
        public Byte CanTxfp { get; set; } 
        public Byte CanMode { get; set; } 
        public Byte CanSjw { get; set; } 
        public Byte CanBs1 { get; set; } 
        public Byte CanBs2 { get; set; } 
        public UInt16 CanPrescaler { get; set; } 
        public UInt32 BasicHardwareInformation { get; set; } 
        /// <summary>
        /// Worked out on every read from bit 0 of BasicHardwareInformation; it has no setter.
        /// </summary>
        public Bootloading.IsolationType IsolationType
        {
            get { return GetIsolationType(); }
        }
        public UInt32 EvveTraConfiguredId { get; set; } 

        /// <summary>
        /// Multi-byte fields are read in the platform's byte order; the first 36 bytes are the same
        /// in both layouts.
        /// </summary>
        internal Int32 Populate(Byte[] data, Int32 startIx)
        {
            UserProgramStartAddress = BitConverter.ToUInt32(data, startIx);
            UserProgramEndAddress = BitConverter.ToUInt32(data, startIx + 4);
            PrimaryBootloaderStartAddress = BitConverter.ToUInt32(data, startIx + 8);
            PrimaryBootloaderEndAddress = BitConverter.ToUInt32(data, startIx + 12);
            SecondaryBootloaderStartAddress = BitConverter.ToUInt32(data, startIx + 16);
            SecondaryBootloaderEndAddress = BitConverter.ToUInt32(data, startIx + 20);
            UserProgramValid = BitConverter.ToUInt16(data, startIx + 24);
            PrimaryBootloaderValid = BitConverter.ToUInt16(data, startIx + 26);
            SecondaryBootloaderValid = BitConverter.ToUInt16(data, startIx + 28);
            Version = BitConverter.ToUInt16(data, startIx + 30);
            Size = BitConverter.ToUInt32(data, startIx + 32);
            // A Size of 0x2c = 44 marks the short layout: BasicHardwareInformation at offset 36
            // and EvveTraConfiguredId at offset 40, while the free text and CAN fields keep their
            // current values.
            if (Size == 0x2c)
            {
                BasicHardwareInformation = BitConverter.ToUInt32(data, startIx + 36);
                EvveTraConfiguredId = BitConverter.ToUInt32(data, startIx + 44 - 4);
            }
            else
            {
                // Any other Size means the long layout. The text is 32 Latin-1 bytes at offset 36,
                // one character per byte, with trailing spaces removed.
                FreeTextBlock = Encoding.GetEncoding("ISO-8859-1")
                    .GetString(data, startIx + 36, 32).TrimEnd(' ');
                CanTtcm = data[startIx + 68];
                CanAbom = data[startIx + 69];
                CanAwum = data[startIx + 70];
                CanNart = data[startIx + 71];
                CanRflm = data[startIx + 72];
                CanTxfp = data[startIx + 73];
                CanMode = data[startIx + 74];
                CanSjw = data[startIx + 75];
                CanBs1 = data[startIx + 76];
                CanBs2 = data[startIx + 77];
                CanPrescaler = BitConverter.ToUInt16(data, startIx + 78);
                BasicHardwareInformation = BitConverter.ToUInt32(data, startIx + 80);
                // 88 - 4 gives offset 84, the last four bytes of the 88-byte layout, just after
                // BasicHardwareInformation at 80.
                EvveTraConfiguredId = BitConverter.ToUInt32(data, startIx + 88-4);
            }

            // The next part starts Size bytes after startIx, as the data declares, not as counted
            // from the fields read. Example: Size 0x2c returns startIx + 44.
            return startIx + Convert.ToInt32(Size);
        }

        public IKeyValueCollection GetKeyValues()
        {
            var dictionary = new KeyValueCollection
            {
                {"UserProgramStartAddress", $"{UserProgramStartAddress}"},
                {"UserProgramEndAddress", $"{UserProgramEndAddress}"},
                {"PrimaryBootloaderStartAddress", $"{PrimaryBootloaderStartAddress}"},
                {"PrimaryBootloaderEndAddress", $"{PrimaryBootloaderEndAddress}"},
                {"SecondaryBootloaderStartAddress", $"{SecondaryBootloaderStartAddress}"},
                {"SecondaryBootloaderEndAddress", $"{SecondaryBootloaderEndAddress}"},
                {"UserProgramValid", $"{UserProgramValid}"},
                {"PrimaryBootloaderValid", $"{PrimaryBootloaderValid}"},
                {"SecondaryBootloaderValid", $"{SecondaryBootloaderValid}"},
                {"Version", $"{Version}"},
                {"Size", $"{Size}"},
                {"FreeTextBlock", $"{FreeTextBlock ?? ""}"},
                {"CanTtcm", $"{CanTtcm}"},
                {"CanAbom", $"{CanAbom}"},
                {"CanAwum", $"{CanAwum}"},
                {"CanNart", $"{CanNart}"},
                {"CanRflm", $"{CanRflm}"},
                {"CanTxfp", $"{CanTxfp}"},
                {"CanMode", $"{CanMode}"},
                {"CanSjw", $"{CanSjw}"},
                {"CanBs1", $"{CanBs1}"},
                {"CanBs2", $"{CanBs2}"},
                {"CanPrescaler", $"{CanPrescaler}"},
                {"BasicHardwareInformation", $"{BasicHardwareInformation}"},
                {"EvveTraConfiguredId", $"{EvveTraConfiguredId}"}
            };
            return dictionary;
        }

        private Bootloading.IsolationType GetIsolationType()
        {
            // Bit 0 set means isolated and clear means unisolated CAN. Example:
            // BasicHardwareInformation 0x3 gives Isolated, while 0x2 gives UnisolatedCan.
            var bitmask = (1 << 0);
            if ((BasicHardwareInformation & bitmask) != bitmask)
            {
                return Bootloading.IsolationType.UnisolatedCan;
            }
            return Bootloading.IsolationType.Isolated;
            
        }

        public IEnumerable<Byte> ToBytes()
        {
            // The text is padded with spaces to 32 characters and only the first 32 are encoded,
            // so longer text is cut and null becomes 32 spaces; Latin-1 gives exactly one byte per
            // character.
            var freeTextBlockBytes = Encoding.GetEncoding("ISO-8859-1")
                .GetBytes((FreeTextBlock ?? string.Empty).PadRight(32, ' ').ToArray(), 0,
                    32);
            // Writes the long layout in Populate's field order, whatever the Size value.
            return BitConverter.GetBytes(UserProgramStartAddress)
                .Concat(BitConverter.GetBytes(UserProgramEndAddress))
                .Concat(BitConverter.GetBytes(PrimaryBootloaderStartAddress))
                .Concat(BitConverter.GetBytes(PrimaryBootloaderEndAddress))
                .Concat(BitConverter.GetBytes(SecondaryBootloaderStartAddress))
                .Concat(BitConverter.GetBytes(SecondaryBootloaderEndAddress))
                .Concat(BitConverter.GetBytes(UserProgramValid))
                .Concat(BitConverter.GetBytes(PrimaryBootloaderValid))
                .Concat(BitConverter.GetBytes(SecondaryBootloaderValid))
                .Concat(BitConverter.GetBytes(Version))
                .Concat(BitConverter.GetBytes(Size))
                .Concat(freeTextBlockBytes)
                .Concat(new[]
                {
                    CanTtcm,
                    CanAbom,
                    CanAwum,
                    CanNart,
                    CanRflm,
                    CanTxfp,
                    CanMode,
                    CanSjw,
                    CanBs1,
                    CanBs2,
                })
                .Concat(BitConverter.GetBytes(CanPrescaler))
                .Concat(BitConverter.GetBytes(BasicHardwareInformation))
                .Concat(BitConverter.GetBytes(EvveTraConfiguredId));
        }
    }

    public class ProductionParametersPart
    {
        public UInt16 Version { get; set; } 
        /// <summary>
        /// 0x14 = 20 bytes: Version 2, a 2-byte gap, Size 4, four 2-byte PCB fields and a 4-byte
        /// production number.
        /// </summary>
        public UInt32 Size { get; set; }= 0x14;
        public UInt16 PcbLaminateVersionMajor { get; set; } 
        public UInt16 PcbLaminateVersionMinor { get; set; } 
        public UInt16 PcbComponentRevisionMajor { get; set; } 
        public UInt16 PcbComponentRevisionMinor { get; set; } 
        public UInt32 ProductionNumber { get; set; } 

        internal Int32 Populate(Byte[] data, Int32 startIx)
        {
            
            Version = BitConverter.ToUInt16(data, startIx);
            // The two bytes after Version are skipped; ToBytes fills them with 0xFF.
            Size = BitConverter.ToUInt32(data, startIx+4);
            PcbLaminateVersionMajor = BitConverter.ToUInt16(data, startIx + 8);
            PcbLaminateVersionMinor = BitConverter.ToUInt16(data, startIx + 10);
            PcbComponentRevisionMajor = BitConverter.ToUInt16(data, startIx + 12);
            PcbComponentRevisionMinor = BitConverter.ToUInt16(data, startIx + 14);
            ProductionNumber = BitConverter.ToUInt32(data, startIx + 16);
            
            // Convert.ToInt32 throws OverflowException when Size exceeds Int32.MaxValue.
            return startIx + System.Convert.ToInt32(Size);
        }

        public IKeyValueCollection GetKeyValues()
        {
            var dictionary = new KeyValueCollection
            {
                {"Version", $"{Version}"},
                {"Size", $"{Size}"},
                {"PcbLaminateVersionMajor", $"{PcbLaminateVersionMajor}"},
                {"PcbLaminateVersionMinor", $"{PcbLaminateVersionMinor}"},
                {"PcbComponentRevisionMajor", $"{PcbComponentRevisionMajor}"},
                {"PcbComponentRevisionMinor", $"{PcbComponentRevisionMinor}"},
                {"ProductionNumber", $"{ProductionNumber}"}
            };
            return dictionary;
        }

        internal IEnumerable<byte> ToBytes()
        {
            // Field order and gap match Populate, so exactly 20 bytes are produced.
            return BitConverter.GetBytes(Version)
                .Concat(new byte[]{0xFF, 0xFF})
                .Concat(BitConverter.GetBytes(Size))
                .Concat(BitConverter.GetBytes(PcbLaminateVersionMajor))
                .Concat(BitConverter.GetBytes(PcbLaminateVersionMinor))
                .Concat(BitConverter.GetBytes(PcbComponentRevisionMajor))
                .Concat(BitConverter.GetBytes(PcbComponentRevisionMinor))
                .Concat(BitConverter.GetBytes(ProductionNumber));
        }
    }
}
