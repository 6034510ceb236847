/*
 * Loads a snippet file saved as JSON and pastes its contents into the schema designer. It does
 * this by running the copy-paste feature's paste handler with this command's settings, project and
 * position.
 */
using System.IO;
using EvveTra.Studio.Controls.SchemaDesigner;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste;
using EvveTra.Studio.Features.CopyPaste.Models;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;

namespace EvveTra.Studio.Features.InsertSnippet
{
    public class InsertSnippetCommandHandler : Command
    {
        private ClipboardSchema _snippet;

        private readonly InsertSnippetCommand _command;
        private readonly SchemaDesigner _schemaDesigner;
        private readonly IMessenger _messenger;

        public InsertSnippetCommandHandler(
            InsertSnippetCommand command,
            SchemaDesigner schemaDesigner,
            IMessenger messenger)
        {
            _command = command;
            _schemaDesigner = schemaDesigner;
            _messenger = messenger;
        }

        /// <summary>
        /// Order matters here, because InsertSnippetItems reads _snippet and only
        /// ReadSnippetFromFile assigns it.
        /// </summary>
        public override void Execute()
        {
            ReadSnippetFromFile();
            InsertSnippetItems();
        }

        private void ReadSnippetFromFile()
        {
            // The whole file is read and deserialized into a ClipboardSchema, the shape the paste
            // handler consumes. File.ReadAllText throws if the path is missing or unreadable.
            _snippet = JsonConvert.DeserializeObject<ClipboardSchema>(File.ReadAllText(_command.Settings.SnippetFilePath));
        }

        private void InsertSnippetItems()
        {
            // The designer's own view model and schema are the paste target, and both setting
            // flags pass straight through.
            ExecuteCommand(new PasteClipboardSchemaItemsCommandHandler(
                new PasteClipboardSchemaItemsCommand(_snippet, _schemaDesigner.ViewModel, _command.Project, _schemaDesigner.ViewModel.Schema, _command.Position, false, _command.Settings.CopyChannelAndUnitNames, _command.Settings.DontCopyConnectionStrokeColors),
                _messenger));
        }
    }
}
