/*
 * Int-backed AC input quality: bad level, bad frequency, being qualified or good.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Ac
{
    public enum AcAcceptability : int
    {
        BadLevel = 0,
        BadFrequency = 1,
        BeingQualified = 2,
        Good = 3
    }
}
