/*
 * Jack extension flag values: 0 means no action, 1 means the jack is extended.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum Extension : byte
    {
        NoAction = 00,
        JackIsExtended = 01
    }
}
