/*
 * Pump run command flag values: 0 commands the pump off, 1 commands it on.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpRun : byte
    {
        CommandPumpOff = 00,
        CommandPumpOn = 01
    }
}
