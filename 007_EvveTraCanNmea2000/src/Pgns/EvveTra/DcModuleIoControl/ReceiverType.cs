/*
 * Byte receiver code; only 0x01, master command IO control, is defined.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.DcModuleIoControl
{
    public enum ReceiverType : byte
    {
        MasterCommandIOControl = 0x01
    }
}
