namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to open the project file at this path.
/// </summary>
public class OpenLocalProjectMessage
{
    public string ProjectUri { get; set; }
}
