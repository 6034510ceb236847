/*
 * Jack type flag values: 0 means straight acting, 1 means kick-down.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum JackType : byte
    {
        StraightActing = 00,
        KickDown = 01
    }
}
