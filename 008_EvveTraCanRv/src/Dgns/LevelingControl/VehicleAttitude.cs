/*
 * Vehicle attitude flag values: 0 means the side is at or above level, 1 means below level.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum VehicleAttitude : byte
    {
        SideIsAtOrAboveLevel = 00,
        SideIsBelowLevel = 01
    }
}
