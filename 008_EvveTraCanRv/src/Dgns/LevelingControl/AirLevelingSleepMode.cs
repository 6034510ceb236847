/*
 * Air leveling sleep flag values: 0 means active mode, 1 means sleep mode.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum AirLevelingSleepMode : byte
    {
        ActiveMode = 00,
        SleepMode = 01
    }
}
