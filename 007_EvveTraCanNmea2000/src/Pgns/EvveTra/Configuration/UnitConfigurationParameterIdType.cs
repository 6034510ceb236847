/*
 * Byte IDs 1 to 3 naming a unit configuration parameter, each with Description text for display.
 */
using System.ComponentModel;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration
{
    public enum UnitConfigurationParameterIdType : byte
    {
        [Description("EvveTra Can Bus ID")]
        EvveTraCanBusId = 0x01,

        [Description("EvveTra Network ID")]
        EvveTraNetworkId = 0x02,

        [Description("EvveTra Master ID")]
        EvveTraMasterId = 0x03
    }
}
