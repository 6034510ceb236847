/*
 * Reference frame of a wind reading, 0 to 4, with 5 to 7 for reserved, error and null.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Environmental
{
	public enum WindReference
	{
		TrueNorth = 0,
		MagneticNorth = 1,
		Apparent = 2,
		Ground = 3,
		Water = 4,
		Reserved = 5,
		Error = 6,
		Null = 7
	};
}
