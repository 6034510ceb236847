/*
 * Inverter standalone, series or parallel role; 14 error, 15 not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Inverter
{
	public enum InverterMode
	{
		Standalone = 0,
		SeriesMaster = 1,
		SeriesSlave = 2,
		ParallelMaster = 3,
		ParallelSlave = 4,
		Error = 14,
		DataNotAvailable = 15,
	}
}
