/*
 * Generator status byte values numbered implicitly, from Stopped at 0 through ConfigurationMode at
 * 10.
 */
namespace EvveTra.Can.Rv.Dgns.GeneratorStatus
{
    public enum Status : byte
    {
        Stopped,
        Preheat,
        Cranking,
        Running,
        Priming,
        Fault,
        EngineRunOnly,
        TestMode,
        VoltageAdjustMode,
        FaultBypassMode,
        ConfigurationMode
    }
}
