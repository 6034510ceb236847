/*
 * Commands that can be sent back about an alert: acknowledge, temporary silence, or test off and
 * on.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
	public enum ResponseCommand
	{
		Acknowledge = 0,
		TemporarySilence = 1,
		TestCommandOff = 2,
		TestCommandOn = 3,
	}
}
