/*
 * Byte error codes for bootloading replies: 0 is success, 1 to 3 request faults, 200 a flash
 * error, 255 unknown.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading
{
    public enum ErrorType : byte
    {
        NoError = 0,
        ParameterUnknown = 1,
        ParameterValueNotAccepted = 2,
        AccessDenied = 3,
        FlashError = 200,
        UnknownError = 255,
    }
}
