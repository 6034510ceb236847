/*
 * Two-value switch telling whether an alert is disabled (0) or enabled (1).
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
	public enum AlertControl
	{
		AlertDisabled = 0,
		AlertEnabled = 1,
	}
}
