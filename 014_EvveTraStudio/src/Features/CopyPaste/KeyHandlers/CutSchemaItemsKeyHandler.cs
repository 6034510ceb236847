using System.Windows.Input;
using EvveTra.Studio.Controls.SchemaDesigner;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.CopyPaste.KeyHandlers
{
    /// <summary>Ctrl+X in the schema designer cuts the selected items.</summary>
    public class CutSchemaItemsKeyHandler : KeyHandlerBase
    {
        private readonly SchemaDesigner _schemaDesigner;

        public CutSchemaItemsKeyHandler(SchemaDesigner schemaDesigner, ICommandExecutor commandExecutor, IQueryExecutor queryExecutor)
            : base(commandExecutor, queryExecutor)
        {
            _schemaDesigner = schemaDesigner;
        }

        public override bool CanHandleKey(Key key)
        {
            // The modifiers must be exactly Control; Ctrl+Shift+X and other combinations fall
            // through to other handlers.
            return key == Key.X && Keyboard.Modifiers == ModifierKeys.Control;
        }

        public override void DoAction()
        {
            Command(new CutSelectedSchemaNodesToClipboardCommand { SchemaDesigner = _schemaDesigner.ViewModel });
        }
    }
}
