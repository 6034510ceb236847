/*
 * Byte reply kind for storage messages: 1 acknowledges, 2 refuses.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Storage
{
	public enum AcknowledgeType : byte
	{
		Acknowledge = 1,
		NegativeAcknowledge = 2,
	}
}
