/*
 * Thermostat fan mode byte values: Auto is 0 and ManualOn is 1.
 */
namespace EvveTra.Can.Rv.Dgns.Thermostat
{
    public enum FanMode : byte
    {
        Auto,
        ManualOn
    }
}
