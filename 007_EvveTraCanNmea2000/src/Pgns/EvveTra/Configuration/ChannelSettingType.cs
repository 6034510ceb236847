/*
 * Byte codes for how a channel is configured: 0 means no setting, and 0x30 to 0x39 plus 0x40 name
 * output, input and window-wiper roles; every ChannelType code appears here too.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration
{
    public enum ChannelSettingType : byte
    {
        NoSetting = 0x00,
        DigitalOutput = 0x30,
        LowsideOutput = 0x31,
        AnalogInput20mA = 0x32,
        LedDriverOutput = 0x33,
        CommonlineForButtons = 0x34,
        HalfbridgeOutput = 0x35,
        WindowWiperFeedback = 0x36,
        WindowWiperOutput = 0x37,
        WindowWiperOutputCorrespondingOtherChannel = 0x38,
        DigitalInput = 0x39,
        AnalogInput = 0x40
    }
}
