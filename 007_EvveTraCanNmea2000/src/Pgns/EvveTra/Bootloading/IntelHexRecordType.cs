/*
 * The six Intel HEX record types as byte codes 0 to 5, matching the record type byte found in each
 * record line.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum IntelHexRecordType : byte
    {
        DataRecord = 0,
        EndOfFileRecord = 1,
        ExtendedSegmentAddressRecord = 2,
        StartSegmentAddressRecord = 3,
        ExtendedLinearAddressRecord = 4,
        StartLinearAddressRecord = 5
    }
}
