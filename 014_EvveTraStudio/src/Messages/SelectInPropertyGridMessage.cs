namespace EvveTra.Studio.Messages;

/// <summary>
/// Shows the item in the property editor.
/// </summary>
public class SelectInPropertyGridMessage
{
    public object Item { get; set; }
}
