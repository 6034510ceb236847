/*
 * High-pressure switch flag values: 0 means inactive, 1 means maximum pressure attained.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpMainfoldHighPressureSwitch : byte
    {
        Inactive = 00,
        MaximumPressureIsAttained = 01
    }
}
