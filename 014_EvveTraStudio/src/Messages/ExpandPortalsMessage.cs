namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells that the portals were expanded or collapsed; the message type alone is the signal.
/// </summary>
public class ExpandPortalsMessage
{
}
