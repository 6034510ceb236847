/*
 * Int-backed error codes for configuration replies, with the same numbers as the bootloading error
 * codes and Description text for display; 0 is success, 200 a flash error and 255 unknown.
 */
using System.ComponentModel;
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration
{
	public enum ErrorType
	{
		[Description("No Error")]
		NoError = 0,

		[Description("Parameter Unknown")]
		ParameterUnknown = 1,

		[Description("Parameer Value Not Accepted")]
		ParameterValueNotAccepted = 2,

		[Description("Access Denied")]
		AccessDenied = 3,

		[Description("Flash Error")]
		FlashError = 200,

		[Description("Unknown Error")]
		UnknownError = 255,
    }
}
