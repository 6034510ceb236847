/*
 * Byte-backed alert lifecycle states 0 to 5, with 253, 254 and 255 set aside for reserved,
 * out-of-range and not-available readings.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Alert
{
    public enum AlertState : byte
    {
        Disabled = 0,
        Normal = 1,
        Active = 2,
        Silenced = 3,
        Acknowledged = 4,
        AwaitingAcknowledged = 5,
        Reserved = 253,
        DataOutOfRange = 254,
        DataNotAvailiable = 255,
    }
}
