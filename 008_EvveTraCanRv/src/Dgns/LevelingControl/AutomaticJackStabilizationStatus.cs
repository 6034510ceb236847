/*
 * Automatic jack stabilization flag values: 0 means not in process, 1 means in process.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum AutomaticJackStabilizationStatus : byte
    {
        NotInProcess = 00,
        InProcess = 01
    }
}
