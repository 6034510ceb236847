using System.Collections.Generic;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to save the selected schema items as a snippet file.
/// </summary>
public class ShowSaveSnippetDialog
{
    public IEnumerable<object> SelectedItems { get; set; }
}
