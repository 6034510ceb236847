/*
 * Holds what the device scanner learns about one bus device: its manufacturer and product codes,
 * version, serial number, NMEA address and an optional EvveTra id. For EvveTra devices found by
 * bootloader query it also keeps the reply the entry was built from. ToString formats most of
 * these values for log lines.
 */
using EvveTra.Can.Nmea2000.Pgns.EvveTra;

namespace EvveTra.Switching.Services.Devices
{
    public class DeviceInfo
    {
        public int ManufacturerCode { get; set; }
        public uint OriginalProductCode { get; set; }
        public uint ProductCode { get; set; }
        public uint ProductVersion { get; set; }
        public uint SerialNumber { get; set; }
        public int NmeaAddress { get; set; }
        public byte? EvvetraId { get; set; }
        public BootloadingGetBootloaderInfoReplyPg BootloaderInfo { get; set; }


        /// <summary>
        /// Leaves out OriginalProductCode and BootloaderInfo. A null EvvetraId prints as nothing,
        /// because string interpolation renders a null nullable as an empty string.
        /// </summary>
        public override string ToString()
        {
            return $" {nameof(ManufacturerCode)}: {ManufacturerCode}, {nameof(ProductCode)}: {ProductCode}, {nameof(ProductVersion)}: {ProductVersion}, {nameof(SerialNumber)}: {SerialNumber}, {nameof(NmeaAddress)}: {NmeaAddress}, {nameof(EvvetraId)}: {EvvetraId},  ";

        }


    }
}
