/*
 * Reported inverter enable state: off, on, error or unavailable.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Inverter
{
	public enum InverterStatusEnableDisable
	{
		Off = 0,
        On = 1,
        Error = 2,
        Unavailable = 3,
    }
}
