using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste;

/// <summary>
/// The inputs for finding the project units that the clipboard's unit nodes are pasted onto.
/// </summary>
public class CreateUnitsFromClipboardCommand
{
    public ClipboardSchema ClipboardSchema { get; set; }

    public SchemaDesignerViewModel SchemaDesigner { get; set; }

    public ProjectViewModel Project { get; set; }

    public CreateUnitsFromClipboardCommand(ClipboardSchema clipboardSchema, SchemaDesignerViewModel schemaDesigner, ProjectViewModel project)
    {
        ClipboardSchema = clipboardSchema;
        SchemaDesigner = schemaDesigner;
        Project = project;
    }
}
