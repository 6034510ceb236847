/*
 * Load sense command: off, on, reserved, or 3 for no action.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Inverter
{
	public enum LoadSenseEnableDisable
	{
		Off = 0,
		On = 1,
		Reserved = 2,
		NoAction = 3,
    }
}
