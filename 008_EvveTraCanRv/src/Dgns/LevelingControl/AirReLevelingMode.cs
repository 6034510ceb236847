/*
 * Air re-leveling flag values: 0 means not active, 1 means re-leveling in process.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum AirReLevelingMode: byte
    {
        NotActive = 00,
        AirReLevelingInProcess = 01
    }
}
