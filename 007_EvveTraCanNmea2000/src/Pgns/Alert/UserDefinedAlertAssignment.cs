/*
 * Three action codes for a user-defined alert assignment, numbered 0 to 2.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
	public enum UserDefinedAlertAssignment
	{
		Instansitate = 0,
		Remove = 1,
		Null = 2,
	}
}
