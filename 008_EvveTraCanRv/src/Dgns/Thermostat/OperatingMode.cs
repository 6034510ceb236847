/*
 * Thermostat operating mode byte values, numbered implicitly from Off at 0 through AuxHeat at 5.
 */
namespace EvveTra.Can.Rv.Dgns.Thermostat
{
    public enum OperatingMode : byte
    {
        Off,
        Cool,
        Heat,
        AutoHeatCool,
        FanOnly,
        AuxHeat
    }
}
