/*
 * Alert severity codes with reserved names in the gaps between them; 14 and 15 mark out-of-range
 * and not-available values.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
	public enum AlertType
	{
		Reserved0 = 0,
		EmergencyAlarm = 1,
		Alarm = 2,
		Reserved3 = 3,
		Reserved4 = 4,
		Warning = 5,
		Reserver6 = 6,
		Reserver7 = 7,
		Caution = 8,
		Reserved13 = 13,
		DataOutOfRange = 14,
		DataNotAvailiable = 15,
	}
}
