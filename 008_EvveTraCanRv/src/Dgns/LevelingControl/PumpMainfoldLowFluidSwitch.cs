/*
 * Low-fluid switch flag values: 0 means inactive, 1 means low fluid level detected.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpMainfoldLowFluidSwitch : byte
    {
        Inactive = 00,
        LowFluidLevelDetected = 01
    }
}
