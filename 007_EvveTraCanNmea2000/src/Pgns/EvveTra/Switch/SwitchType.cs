/*
 * Byte codes 0 to 5 for switch kinds, from pulse and momentary to dimmer, multistate and signal
 * values.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch
{
    public enum SwitchType : byte
    {
        Pulse = 0,
        Momentary = 1,
        RotarySwitch = 2,
        DimmerValue = 3,
        MultistateSwitch = 4,
        SignalValue = 5,
    }
}
