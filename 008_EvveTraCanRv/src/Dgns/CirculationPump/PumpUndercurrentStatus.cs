/*
 * Pump undercurrent flag values: 0 means none detected, 1 means undercurrent detected.
 */
namespace EvveTra.Can.Rv.Dgns.CirculationPump
{
    public enum PumpUndercurrentStatus : byte
    {
        NoUndercurrentDetected = 0x00,
        UndercurrentDetected = 0x01
    }
}
