/*
 * Pump temperature flag values: 0 means normal, 1 means a temperature warning.
 */
namespace EvveTra.Can.Rv.Dgns.CirculationPump
{
    public enum PumpTemperatureStatus : byte
    {
        TemperatureNormal = 0x00,
        TemperatureWarning = 0x01
    }
}
