/*
 * Pump overcurrent flag values: 0 means none detected, 1 means overcurrent detected.
 */
namespace EvveTra.Can.Rv.Dgns.CirculationPump
{
    public enum PumpOvercurrentStatus : byte
    {
        NoOvercurrentDetected = 0x00,
        OvercurrentDetected = 0x01
    }
}
