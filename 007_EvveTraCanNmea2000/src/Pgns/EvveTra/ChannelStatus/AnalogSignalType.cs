/*
 * Int-backed kinds of analog input signal, each tagged with Description text for display; 4 has no
 * member, so a raw 4 converts to an unnamed value, and 255 stands for unknown.
 */
using System.ComponentModel;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.ChannelStatus
{
    public enum AnalogSignalType : int
    {
        [Description("Absolute Voltage Millivolt")]
        AbsoluteVoltageMilliVolt = 1,

        [Description("Absolute Voltage Microampere")]
        AbsoluteVoltageMicroAmpere = 2,

        [Description("Absolute Ohm")]
        AbsoluteOhm = 3,

        [Description("Multiswitch")]
        Multiswitch = 5,

        [Description("Fire Alarm")]
        FireAlarm = 6,

        [Description("Unknown")]
        Unknown = 255
    }
}
