namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells that saving the project failed; the message type alone is the signal.
/// </summary>
public class ProjectSaveFailedMessage
{
}
