/*
 * How an alert was triggered, with codes 13 to 15 for reserved and invalid data.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
	public enum TriggerCondition
	{
		Manual = 0,
		Auto = 1,
		Test = 2,
		Disabled = 3,
		Reserved = 13,
		DataOutOfRange = 14,
		DataNotAvailiable = 15,
	}
}
