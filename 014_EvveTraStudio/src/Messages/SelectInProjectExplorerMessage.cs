namespace EvveTra.Studio.Messages;

/// <summary>
/// Selects the item (a unit, or a schema node standing for one) in the project explorer.
/// </summary>
public class SelectInProjectExplorerMessage
{
    public object SelectedItem { get; set; }
}
