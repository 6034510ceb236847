/*
 * Byte flag where 0 leaves error checking in force and 0x47 asks to override it.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
	public enum CommandOverride : byte
	{
        NoOverride = 0,
        OverrideErrorCheck = 0x47, // 'G'
    }
}
