/*
 * Cuts the designer's selected schema nodes by running the copy command and then the delete
 * command on the same designer. Copy runs first so the selection is captured before deletion
 * removes it.
 */
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste;

public class CutSelectedSchemaNodesToClipboardCommand : Command
{
    public SchemaDesignerViewModel SchemaDesigner { get; set; }

    public override void Execute()
    {
        CopySelectedSchemaNodes();
        DeleteSelectedSchemaNodes();
    }

    private void CopySelectedSchemaNodes()
    {
        ExecuteCommand(new CopySelectedSchemaNodesToClipboardCommand { SchemaDesigner = SchemaDesigner });
    }

    private void DeleteSelectedSchemaNodes()
    {
        ExecuteCommand(new DeleteSelectedSchemaItemsCommand { SchemaDesigner = SchemaDesigner });
    }
}
