namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells that the signed-in user or the licence changed; the message type alone is the signal.
/// </summary>
public class UserContextChangedMessage
{
}
