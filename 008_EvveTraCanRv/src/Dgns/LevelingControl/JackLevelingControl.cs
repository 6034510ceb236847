/*
 * Jack leveling control flag values: 0 means off, 1 means on.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum JackLevelingControl : byte
    {
        Off = 00,
        On = 01
    }
}
