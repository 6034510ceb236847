/*
 * Switch status values 0 to 3: off, on, error and unavailable.
 */
namespace EvveTra.Can.Nmea2000.Pgns.BinaryStatusReport
{
	public enum BinarySwitchStatus
	{
		Off = 0,
		On = 1,
		Error = 2,
		Unavailable = 3,
	}
}
