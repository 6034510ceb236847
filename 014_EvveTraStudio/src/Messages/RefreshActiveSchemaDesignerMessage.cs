namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to redraw the active schema designer; the message type alone is the signal.
/// </summary>
public class RefreshActiveSchemaDesignerMessage
{
}
