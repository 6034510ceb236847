/*
 * Byte reply for production parameter messages: 1 ack, 2 nack.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.ProductionParameters
{
    public enum AcknowledgeCode : byte
    {
        Ack = 0x01,
        Nack = 0x02
    }
}
