/*
 * Byte code for the bootload target microcontroller; only 1 and 2 are named.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum BootloaderTargetUC : byte
    {
        STArmCortexM3STM32F107 = 1,
        XReserved = 2,
    }
}
