/*
 * Reported circulation pump output byte values: off 0, on 1, test forced on 5.
 */
namespace EvveTra.Can.Rv.Dgns.CirculationPump
{
    public enum OutputStatus : byte
    {
        Off = 0,
        On = 0x01,
        TestForcedOn = 0x05,
    }
}
