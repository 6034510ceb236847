namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to open the WDU finder; the message type alone is the signal.
/// </summary>
public class ShowWDUFinderWindowMessage
{
}
