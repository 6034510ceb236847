/*
 * Int-backed storage header kind; only the config data file stream, 1, exists.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Storage
{
    public enum HeaderType : int
    {
        EvveTraConfigDataFileStream = 1,
    }
}
