/*
 * Byte storage error codes, numbered like the other error sets: 0 success, 255 unknown.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Storage
{
	public enum ErrorCodeType : byte
	{
		NoError = 0,

		ParameterUnknown = 1,

		ParameterValueNotAccepted = 2,

		AccessDenied = 3,

		FlashError = 200,

		UnknownError = 255,
    }
}
