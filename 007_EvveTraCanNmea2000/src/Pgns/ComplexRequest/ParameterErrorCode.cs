/*
 * Byte result codes for one parameter in a group request reply; 0 means success and 15 marks the
 * value as not set.
 */
namespace EvveTra.Can.Nmea2000.Pgns.ComplexRequest
{
	public enum ParameterErrorCode : byte
	{
        NoError = 0,
        InvalidRequest = 1,
        TemporarilyUnableToComply = 2,
        RequestOutOfRange = 3,		
        AccessDenied = 4,
        RequestNotSupported = 5,
        ReadOrWriteNotSupported = 6,
        NotSet = 15
    }
}
