using System.Windows.Input;
using EvveTra.Studio.Controls.SchemaDesigner;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Infrastructure;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.CopyPaste.KeyHandlers
{
    /// <summary>Ctrl+V in the schema designer asks for a paste at the default position.</summary>
    public class PasteSchemaItemsKeyHandler : KeyHandlerBase
    {
        private readonly SchemaDesigner _schemaDesigner;
        private readonly IMessenger _messenger;

        public PasteSchemaItemsKeyHandler(SchemaDesigner schemaDesigner, IMessenger messenger, ICommandExecutor commandExecutor, IQueryExecutor queryExecutor)
            : base(commandExecutor, queryExecutor)
        {
            _schemaDesigner = schemaDesigner;
            _messenger = messenger;
        }

        public override bool CanHandleKey(Key key)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+V is left to other handlers.
            return key == Key.V && Keyboard.Modifiers == ModifierKeys.Control;
        }

        public override void DoAction()
        {
            // No position is sent with the request; the recipient of the message chooses it.
            _messenger.Send(new PasteSchemaItemsFromClipboardRequest());
        }
    }
}
