/*
 * Byte marker identifying which program image is meant: user application or either bootloader.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
	public enum ProgramType : byte
	{
		UserApplication = 0x55, // 'U'
		PrimaryBootloader = 0x66, // 'f'
		SecondaryBootloader = 0x77, // 'w'
	}
}
