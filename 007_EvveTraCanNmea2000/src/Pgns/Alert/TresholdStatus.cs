/*
 * Where a monitored value sits against its high and low thresholds, with codes 13 to 15 for
 * reserved and invalid data.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
	public enum TresholdStatus
	{
		Normal = 0,
		TresholdExceeded = 1,
		ExtremeTresholdExceeded = 2,
		LowTresholdExceeded = 3,
		ExtremeLowTresholdExceeded = 4,
		Reserver = 13,
		DataOutOfRange = 14,
		DataNotAvailiable = 15,
	}
}
