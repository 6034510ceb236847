/*
 * Byte network mode: normal operation, 1, or installation test, 2.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.NetworkControl
{
    public enum NetworkMode : byte
    {
        NormalNetworkMode = 0x01,
        InstallationTestMode = 0x02,
    }
}
