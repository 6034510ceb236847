/*
 * Reply kind for bootloading messages: 1 acknowledges, 2 refuses; 0 has no name.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
	public enum AcknowledgeType
	{
		Acknowledge = 1,
		NegativeAcknowledge = 2,
    }
}
