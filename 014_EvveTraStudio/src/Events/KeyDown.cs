using System.Windows.Input;

namespace EvveTra.Studio.Events;

/// <summary>
/// A key pressed in the main window, forwarded through the messenger.
/// </summary>
public class KeyDown
{
    public Key Key { get; set; }
}
