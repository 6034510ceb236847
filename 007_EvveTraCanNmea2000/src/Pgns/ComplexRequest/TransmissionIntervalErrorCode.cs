/*
 * Byte result codes answering a transmit interval request; 0 means no error, and codes 3 to 6
 * carry the same names and values as in PgnErrorCode.
 */
namespace EvveTra.Can.Nmea2000.Pgns.ComplexRequest
{
	public enum TransmissionIntervalErrorCode : byte
	{
		NoError = 0,
		TransmitIntervalNotSupported = 1,
		TransmitIntervalisLessThanMeasurement = 2,
		AccessDenied = 3,
		RequestOrCommandNotSupported = 4,
		DefinerTagNotSupported = 5,
		ReadOrWriteNotSupported = 6,
    }
}
