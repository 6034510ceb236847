/*
 * Inverter operating state 0 to 4; 14 error, 15 data not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Inverter
{
	public enum OperatingStateInverter
	{
		Invert = 0,
		AcPassthru = 1,
		LoadSense = 2,
		Fault = 3,
		Disabled = 4,
		Error = 14,
		DataNotAvailable = 15,
    }
}
