/*
 * Byte channel kinds reported in channel status, using the same codes as the matching
 * ChannelSettingType members.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.ChannelStatus
{
    public enum ChannelType : byte
    {
        DigitalOutput = 0x30, // '0'
        HalfBridgeOutput = 0x35, // '5'
        WindowWiper = 0x37, // '7'
        DigitalInputData = 0x39, // '9'
        AnalogInputData = 0x40 // '@'
    }
}
