/*
 * Copies the schema designer's selected items to the clipboard: a query turns the selection into a
 * ClipboardSchema, which is then placed under the ClipboardSchema format and kept after the
 * application exits.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class CopySelectedSchemaNodesToClipboardCommand : Command
    {
        private ClipboardSchema _clipboardSchema;

        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            // Order matters, because CopySchemaToClipboard copies whatever GetClipboardSchema last
            // stored in the field.
            GetClipboardSchema();
            CopySchemaToClipboard();
        }

        private void GetClipboardSchema()
        {
            _clipboardSchema = Query<ClipboardSchema>(new ClipboardSchemaQuery { Items = SchemaDesigner.SelectedItems });
        }

        private void CopySchemaToClipboard()
        {
            ExecuteCommand(new CopyToClipboardCommand
            {
                Format = ClipboardFormatTypes.ClipboardSchema,
                ObjectToCopy = _clipboardSchema,
                LeaveDataOnApplicationExit = true
            });
        }
    }
}
