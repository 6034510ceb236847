/*
 * Byte codes telling whether a PGN list is transmitted, 0, or received, 1.
 */
namespace EvveTra.Can.Nmea2000.Pgns.PgnList
{
	public enum GroupFunctionCode : byte
	{
		TransmitPgnList = 0,
		ReceivePgnList = 1,
	}
}
