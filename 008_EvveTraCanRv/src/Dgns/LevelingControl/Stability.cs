/*
 * Stability flag values: 0 means no action, 1 means pressure detected.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum Stability : byte
    {
        NoAction = 00,
        PressureDetected = 01
    }
}
