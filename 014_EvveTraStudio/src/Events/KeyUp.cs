using System.Windows.Input;

namespace EvveTra.Studio.Events;

/// <summary>
/// A key released in the main window, forwarded through the messenger.
/// </summary>
public class KeyUp
{
    public Key Key { get; set; }
}
