/*
 * Pump run status flag values: 0 means not running, 1 means running.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpRunStatus : byte
    {
        NotRunning = 00,
        Running = 01
    }
}
