/*
 * Commanded pump direction flag values: 0 means forward, 1 means reverse or reversing valve.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpDirectionCommand : byte
    {
        PumpRunForward = 00,
        PumpRunReversedOrReversingValveActive = 01
    }
}
