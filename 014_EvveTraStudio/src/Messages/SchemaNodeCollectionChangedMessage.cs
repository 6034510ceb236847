namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells that nodes were added to or removed from a schema; the message type alone is the signal.
/// </summary>
public class SchemaNodeCollectionChangedMessage
{
}
