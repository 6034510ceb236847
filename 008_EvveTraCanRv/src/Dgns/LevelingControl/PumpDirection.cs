/*
 * Reported pump direction flag values: 0 means forward, 1 means reversed or reversing valve
 * active.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpDirection : byte
    {
        PumpIsRunningForwards = 00,
        PumpIsReversedOrReversingValveActive = 01
    }
}
