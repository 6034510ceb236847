/*
 * Byte file format code; only the value 1 is defined.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum BootloaderFileType : byte
    {
        EvveTraEncryptedFileFormatV10 = 0x1,
    }
}
