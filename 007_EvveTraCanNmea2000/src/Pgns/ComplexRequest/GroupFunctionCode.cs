/*
 * Byte codes 0 to 6 naming the function of a group message: request, command, acknowledge, read
 * fields or write fields, and their replies.
 */
namespace EvveTra.Can.Nmea2000.Pgns.ComplexRequest
{
	public enum GroupFunctionCode : byte
	{
		RequestMessage = 0,
		CommandMessage = 1,
		AcknowledgeMessage = 2,
		ReadFields = 3,
		ReadFieldsReply = 4,
		WriteFields = 5,
		WriteFieldsReply = 6,
	}
}
