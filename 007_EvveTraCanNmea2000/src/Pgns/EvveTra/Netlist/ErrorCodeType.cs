/*
 * Int-backed netlist error codes with Description text for display, numbered like the other error
 * sets here: 0 success, 1 to 3 request faults, 200 flash error, 255 unknown.
 */
using System.ComponentModel;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Netlist
{
    public enum ErrorCodeType : int
    {
        [Description("No Error")]
        NoError=0,

        [Description("Parameter Unknown")]
        ParameterUnknown=1,

        [Description("Parameter Value Not Accepted")]
        ParameterValueNotAccepted=2,

        [Description("Access Denied")]
        AccessDenied=3,

        [Description("Flash Error")]
        FlashError=200,

        [Description("Unknown Error")]
        UnknownError=255
    }
}
