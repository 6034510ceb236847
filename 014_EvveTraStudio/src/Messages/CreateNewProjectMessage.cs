namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to create a new project; the message type alone is the signal.
/// </summary>
public class CreateNewProjectMessage
{
}
