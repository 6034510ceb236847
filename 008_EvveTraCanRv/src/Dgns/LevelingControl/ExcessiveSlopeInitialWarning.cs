/*
 * Initial excessive-slope warning flag values: 0 means no warning, 1 means warning.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum ExcessiveSlopeInitialWarning : byte
    {
        NoWarning = 00,
        Warning = 01
    }
}
