/*
 * Byte choice between sending an update to one device or as a multicast.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum BootloaderTransferProtocol : byte
    {
        DeviceSpecific = 1,
        MulticastUpdate = 2,
    }
}
