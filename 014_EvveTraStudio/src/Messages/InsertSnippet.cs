namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the active schema designer to insert a snippet, at the last context menu position when
/// set, else at the default paste position.
/// </summary>
public class InsertSnippet
{
    public bool InsertAtLastContextMenuPosition { get; set; }
}
