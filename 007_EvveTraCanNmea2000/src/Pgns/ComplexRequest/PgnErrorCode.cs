/*
 * Byte result codes for the requested PGN as a whole, with 0 meaning no error.
 */
namespace EvveTra.Can.Nmea2000.Pgns.ComplexRequest
{
	public enum PgnErrorCode : byte
	{
		NoError = 0,
		PgnNotSupported = 1,
		PgnTemporarilyNotAvailable = 2,
		AccessDenied = 3,
		RequestOrCommandNotSupported = 4,
		DefinerTagNotSupported = 5,
		ReadOrWriteNotSupported = 6,
    }
}
