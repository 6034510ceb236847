using System.Windows.Input;
using EvveTra.Studio.Controls.SchemaDesigner;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.CopyPaste.KeyHandlers
{
    /// <summary>Ctrl+C in the schema designer copies the selected items.</summary>
    public class CopySchemaItemsKeyHandler : KeyHandlerBase
    {
        /// <summary>
        /// Kept so the copy command works on the designer's view model, not on the control.
        /// </summary>
        private readonly SchemaDesigner _schemaDesigner;

        public CopySchemaItemsKeyHandler(SchemaDesigner schemaDesigner, ICommandExecutor commandExecutor, IQueryExecutor queryExecutor)
            : base(commandExecutor, queryExecutor)
        {
            _schemaDesigner = schemaDesigner;
        }

        public override bool CanHandleKey(Key key)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+C or Ctrl+Alt+C is not taken by
            // this handler.
            return key == Key.C && Keyboard.Modifiers == ModifierKeys.Control;
        }

        public override void DoAction()
        {
            Command(new CopySelectedSchemaNodesToClipboardCommand { SchemaDesigner = _schemaDesigner.ViewModel });
        }
    }
}
