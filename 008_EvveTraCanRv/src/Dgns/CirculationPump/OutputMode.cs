/*
 * Output mode byte values for a circulation pump test: off/end-of-test 0, forced on 5.
 */
namespace EvveTra.Can.Rv.Dgns.CirculationPump
{
    public enum OutputMode : byte
    {
        OffEndOfTest = 0,
        TestForcedOn = 0x05,
    }
}
