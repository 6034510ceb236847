/*
 * Byte codes for a priority field: 0 to 7 set that priority directly, 8 leaves it unchanged, 9
 * restores the default, and 10 to 15 are reserved.
 */
namespace EvveTra.Can.Nmea2000.Pgns.ComplexRequest
{
	public enum PrioritySetting : byte
	{
		Priority0 = 0,
		Priority1 = 1,
		Priority2 = 2,
		Priority3 = 3,
		Priority4 = 4,
		Priority5 = 5,
		Priority6 = 6,
		Priority7 = 7,
		DoNotChangePriority = 8,
		ReturnPriorityToDefault = 9,
		Reserved0 = 10,
		Reserved1 = 11,
		Reserved2 = 12,
		Reserved3 = 13,
		Reserved4 = 14,
		Reserved5 = 15,
    }
}
