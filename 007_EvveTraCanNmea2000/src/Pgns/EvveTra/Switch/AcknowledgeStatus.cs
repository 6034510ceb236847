/*
 * Byte reply status for switch messages: 0x10 ack, 0x11 nack.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch
{
    public enum AcknowledgeStatus : byte
    {
        Ack = 0x10,
        Nack = 0x11
    }
}
