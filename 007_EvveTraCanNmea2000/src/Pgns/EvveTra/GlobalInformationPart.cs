/*
 * Maps a 64-byte information block of version numbers, product identity, three dates, codes and a
 * processor type. Populate reads it from any offset in a larger buffer and returns where the next
 * block starts, using the block's own Size. ToBytes writes the same layout, with two 0xFF bytes
 * after Version. Dates travel as decimal numbers of the form year × 10000 + month × 100 + day.
 * GetDate and GetUintDate convert between that form and nullable DateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class GlobalInformationPart
    {
        #region Public properties

        public ushort Version { get; set; }
        /// <summary>
        /// The default of 64 equals the number of bytes ToBytes writes.
        /// </summary>
        public uint Size { get; set; } = 64;
        public ushort PrimaryBootloaderVersionMajor { get; set; }
        public ushort PrimaryBootloaderVersionMinor { get; set; }
        public ushort UserApplicationVersionMajor { get; set; }
        public ushort UserApplicationVersionMinor { get; set; }
        public ushort SecondaryBootloaderVersionMajor { get; set; }
        public ushort SecondaryBootloaderVersionMinor { get; set; }
        public uint ProductCode { get; set; }
        public uint ProductVersion { get; set; }
        /// <summary>
        /// A null date means the encoded number was not a valid calendar date, for example a stored
        /// 0.
        /// </summary>
        public DateTime? ProductionDate { get; set; }
        public DateTime? WarrantyExpires { get; set; }
        public DateTime? ServiceDate { get; set; }
        public uint ServiceCode { get; set; }

        public uint SecurityCode { get; set; }
        public uint SerialNumber { get; set; }
        public uint PukCode { get; set; }
        public uint PinCode { get; set; }

        public ProcessorHardwareType ProcessorHardware { get; set; } 

        #endregion
        #region Methods

        /// <summary>
        /// Bytes 2–3 after Version are not read; ToBytes fills them with 0xFF. Size sits at +4, and
        /// the last field, ProcessorHardware, occupies +60 to +63.
        /// </summary>
        internal int Populate(byte[] data, int startIx) {
            Version = BitConverter.ToUInt16(data, startIx);
            Size = BitConverter.ToUInt32(data, startIx+4);
            PrimaryBootloaderVersionMajor = BitConverter.ToUInt16(data, startIx+8);
            PrimaryBootloaderVersionMinor = BitConverter.ToUInt16(data, startIx+10);
            UserApplicationVersionMajor = BitConverter.ToUInt16(data, startIx+12);
            UserApplicationVersionMinor = BitConverter.ToUInt16(data, startIx+14);
            SecondaryBootloaderVersionMajor = BitConverter.ToUInt16(data, startIx+16);
            SecondaryBootloaderVersionMinor = BitConverter.ToUInt16(data, startIx+18);
            ProductCode = BitConverter.ToUInt32(data, startIx+20);
            ProductVersion = BitConverter.ToUInt32(data, startIx+24);

            // A malformed date becomes null here instead of throwing, so one bad field does not
            // stop the rest of the block from being read.
            var uintDate = BitConverter.ToUInt32(data, startIx+28);
            ProductionDate = GetDate(uintDate);
            
            uintDate = BitConverter.ToUInt32(data, startIx+32);
            WarrantyExpires = GetDate(uintDate);
            
            uintDate = BitConverter.ToUInt32(data, startIx+36);
            ServiceDate = GetDate(uintDate);
            
            ServiceCode = BitConverter.ToUInt32(data, startIx+40);
            SecurityCode = BitConverter.ToUInt32(data, startIx+44);
            SerialNumber = BitConverter.ToUInt32(data, startIx+48);
            PukCode = BitConverter.ToUInt32(data, startIx+52);
            PinCode = BitConverter.ToUInt32(data, startIx+56);
            ProcessorHardware = (ProcessorHardwareType) BitConverter.ToUInt32(data, startIx+60);

            // The next position comes from the declared Size, not from the 64 bytes read, so a
            // larger Size skips trailing bytes. A Size above int.MaxValue makes Convert.ToInt32
            // throw OverflowException.
            return startIx + Convert.ToInt32(Size);
        }

        /// <summary>
        /// PukCode and PinCode are not listed. Null dates format as empty text.
        /// </summary>
        public IKeyValueCollection GetKeyValues() {
            return new KeyValueCollection {
                {"Version", $"{Version}"},
                {"Size", $"{Size}"},
                {"PrimaryBootloaderVersionMajor", $"{PrimaryBootloaderVersionMajor}"},
                {"PrimaryBootloaderVersionMinor", $"{PrimaryBootloaderVersionMinor}"},
                {"UserApplicationVersionMajor", $"{UserApplicationVersionMajor}"},
                {"UserApplicationVersionMinor", $"{UserApplicationVersionMinor}"},
                {"SecondaryBootloaderVersionMajor", $"{SecondaryBootloaderVersionMajor}"},
                {"SecondaryBootloaderVersionMinor", $"{SecondaryBootloaderVersionMinor}"},
                {"ProductCode", $"{ProductCode}"},
                {"ProductVersion", $"{ProductVersion}"},
                {"ProductionDate", $"{ProductionDate}"},
                {"WarrantyExpires", $"{WarrantyExpires}"},
                {"ServiceDate", $"{ServiceDate}"},
                {"ServiceCode", $"{ServiceCode}"},
                {"SecurityCode", $"{SecurityCode}"},
                {"SerialNumber", $"{SerialNumber}"},
                {"ProcessorHardware", $"{ProcessorHardware}"}
            };
        } 

        private DateTime? GetDate(uint uintDate) {

            // Example: 120230 gives year 12, month (120230 % 10000) / 100 = 2 and day 30. February
            // of year 12 has 29 days, so the result is null. A stored 0 already fails at the year
            // check.
            var year = (int)(uintDate / 10000);
            if (year < 1 || year > 9999)
            {
                return null;
            }

            var month = (int) ((uintDate % 10000) / 100);
            if (month < 1 || month > 12)
            {
                return null;
            }

            var day = (int)(uintDate % 100);
            // Checking the day against DaysInMonth keeps the DateTime constructor from throwing on
            // values such as day 31 in a 30-day month.
            if (day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                return null;
            }

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// This is the inverse of GetDate. Null is written as 0, which GetDate reads back as null.
        /// </summary>
        private uint GetUintDate(DateTime? date)
        {
            if(!date.HasValue)
                return 0;
            return (uint) (date.Value.Year * 10000 + date.Value.Month * 100 + date.Value.Day);
        }

        /// <summary>
        /// The output is always 64 bytes: 2 + 2 + 4 + 6 × 2 + 2 × 4 + 3 × 4 + 5 × 4 + 4. Size is
        /// written as stored, not computed from this output.
        /// </summary>
        internal IEnumerable<byte> ToBytes()
        {
            return BitConverter.GetBytes(Version)
                .Concat(new byte[] {0xff, 0xff})
                .Concat(BitConverter.GetBytes(Size))
                .Concat(BitConverter.GetBytes(PrimaryBootloaderVersionMajor))
                .Concat(BitConverter.GetBytes(PrimaryBootloaderVersionMinor))
                .Concat(BitConverter.GetBytes(UserApplicationVersionMajor))
                .Concat(BitConverter.GetBytes(UserApplicationVersionMinor))
                .Concat(BitConverter.GetBytes(SecondaryBootloaderVersionMajor))
                .Concat(BitConverter.GetBytes(SecondaryBootloaderVersionMinor))
                .Concat(BitConverter.GetBytes(ProductCode))
                .Concat(BitConverter.GetBytes(ProductVersion))
                .Concat(BitConverter.GetBytes(GetUintDate(ProductionDate)))
                .Concat(BitConverter.GetBytes(GetUintDate(WarrantyExpires)))
                .Concat(BitConverter.GetBytes(GetUintDate(ServiceDate)))
                .Concat(BitConverter.GetBytes(ServiceCode))
                .Concat(BitConverter.GetBytes(SecurityCode))
                .Concat(BitConverter.GetBytes(SerialNumber))
                .Concat(BitConverter.GetBytes(PukCode))
                .Concat(BitConverter.GetBytes(PinCode))
                .Concat(BitConverter.GetBytes((uint) ProcessorHardware));
        }
        #endregion
    }
}
