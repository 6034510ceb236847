using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Asks the main window to put the schema documents back in schema order, keeping the given
/// designer active.
/// </summary>
public class ReArrangeDocumentsRequest
{
    public SchemaDesignerViewModel ActiveDesigner { get; set; }
}
