namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells that the schema size changed; the message type alone is the signal.
/// </summary>
public class SchemaSizeUpdatedMessage
{
}
