/*
 * Int-backed file mode whose only value, zero, is Intel HEX.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum HexFileMode : int
    {
        IntelHex = 0
    }
}
