/*
 * Byte codes 1 to 4 choosing what a bootloading access addresses: application data, either
 * bootloader section, or information exchange and production access.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum AccessType : byte
    {
        ApplicationData = 0x1,
        BootloaderPrimarySection = 0x2,
        BootloaderSecondarySection = 0x3,
        InformationExchangeAndProductionAccess = 0x4
    }
}
