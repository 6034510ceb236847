namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the component toolbox to evaluate the components' master compatibility again; the message type alone is the signal.
/// </summary>
public class RefreshComponentToolboxMessage
{
}
