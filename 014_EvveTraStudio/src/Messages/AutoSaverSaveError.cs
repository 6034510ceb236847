/*
 * Payload class holding a single settable Message string and nothing else.
 */
namespace EvveTra.Studio.Messages;

public class AutoSaverSaveError
{
    public string Message { get; set; }
}
