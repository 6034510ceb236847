/*
 * Uint-backed processor hardware codes, each with a Description attribute giving a readable name
 * for display.
 */
using System.ComponentModel;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
	public enum ProcessorHardwareType : uint
	{
		[Description("STM High Density")]
		StmHighDensity = 103,

		[Description("STM Connectivity")]
		StmConnectivity = 107,

		[Description("STM Plus!")]
		StmPlus = 217,
	}
}
