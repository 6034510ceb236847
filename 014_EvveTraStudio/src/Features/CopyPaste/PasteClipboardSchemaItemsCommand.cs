/*
 * Routes a paste request. The handler asks PasteIssuesQuery what in the clipboard schema conflicts
 * with the project. It then either passes the command to the paste-issue dialog through the
 * messenger or runs DoPasteClipboardSchemaItemsCommandHandler directly. The command object holds
 * all the paste inputs and is the only state the two paths share.
 */
using System.Linq;
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Features.CopyPaste.PasteIssues;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// A paste of a clipboard schema (from the clipboard or a snippet) into a schema at a position.
    /// </summary>
    public class PasteClipboardSchemaItemsCommand
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public ProjectViewModel Project { get; set; }
        public SchemaViewModel Schema { get; set; }
        public Point PastePosition { get; set; }
        public bool IgnoreComponentsInSchema { get; set; }
        public bool CopyChannelAndUnitNames { get; set; }
        public bool DontCopyConnectionStrokeColors { get; set; }

        public PasteClipboardSchemaItemsCommand(ClipboardSchema clipboardSchema, SchemaDesignerViewModel schemaDesigner,
            ProjectViewModel project, SchemaViewModel schema, Point pastePosition, bool ignoreComponentsInSchema,
            bool copyChannelAndUnitNames, bool dontCopyConnectionStrokeColors)
        {
            ClipboardSchema = clipboardSchema;
            SchemaDesigner = schemaDesigner;
            Project = project;
            Schema = schema;
            PastePosition = pastePosition;
            IgnoreComponentsInSchema = ignoreComponentsInSchema;
            CopyChannelAndUnitNames = copyChannelAndUnitNames;
            DontCopyConnectionStrokeColors = dontCopyConnectionStrokeColors;
        }
    }

    /// <summary>
    /// Pastes at once when nothing in the clipboard schema needs the user's choice; otherwise asks
    /// for the paste-issue dialog, which pastes once every issue is resolved. An empty clipboard
    /// pastes nothing.
    /// </summary>
    public class PasteClipboardSchemaItemsCommandHandler : Command
    {
        private readonly PasteClipboardSchemaItemsCommand _command;
        private readonly IMessenger _messenger;

        public PasteClipboardSchemaItemsCommandHandler(PasteClipboardSchemaItemsCommand command, IMessenger messenger)
        {
            _command = command;
            _messenger = messenger;
        }

        public override void Execute()
        {
            // This check runs before the issues query, so neither the query nor the paste handler
            // ever receives a null schema.
            if (_command.ClipboardSchema == null)
            {
                return;
            }

            // The query needs the project as well as the schema, because issues such as a portal
            // signal that already has a source only exist relative to what the project already
            // contains.
            var issues = Query(new PasteIssuesQuery
            {
                ClipboardSchema = _command.ClipboardSchema,
                Project = _command.Project
            });

            if (issues.Any())
            {
                // The dialog receives the command object itself, so when it pastes later it uses
                // the same schema, designer, position and flags as this call.
                _messenger.Send(new ResolvePasteIssuesDialogViewModel.ShowMessage(issues.ToArray(), _command));
                return;
            }

            // The paste runs through ExecuteCommand, handing on the same command and messenger
            // this handler was built with.
            ExecuteCommand(new DoPasteClipboardSchemaItemsCommandHandler(_command, _messenger));
        }
    }
}
