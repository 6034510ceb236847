/*
 * Thermostat schedule mode byte values; the only value defined is Disabled, 0.
 */
namespace EvveTra.Can.Rv.Dgns.Thermostat
{
    public enum ScheduleMode : byte
    {
        Disabled,
    }
}
