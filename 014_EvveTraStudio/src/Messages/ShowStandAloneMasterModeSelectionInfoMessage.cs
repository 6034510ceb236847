namespace EvveTra.Studio.Messages;

/// <summary>
/// Informs the user about the stand-alone master mode just selected; the message type alone is
/// the signal.
/// </summary>
public class ShowStandAloneMasterModeSelectionInfoMessage
{
}
