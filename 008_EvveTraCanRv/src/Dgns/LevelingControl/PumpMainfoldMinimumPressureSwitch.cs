/*
 * Minimum-pressure switch flag values: 0 means inactive, 1 means minimum operating pressure
 * attained.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum PumpMainfoldMinimumPressureSwitch : byte
    {
        Inactive = 00,
        MinimumOperatingPressureIsAttained = 01
    }
}
