/*
 * Pairs a command that carries the target project with a handler that runs it. Execute queries for
 * insert-snippet settings and returns early when the query gives null. Otherwise it executes an
 * insert command for the project at a paste position taken from the designer. A banned-component
 * failure during the insert is shown to the user as a warning instead of propagating.
 */
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Controls.SchemaDesigner;
using GalaSoft.MvvmLight.Messaging;
using EvveTra.Studio.Core.Queries;
using System.Windows;
using EvveTra.Studio.Features.CopyPaste;
using EvveTra.Studio.Features.CopyPaste.PasteIssues;
using WpfMessageBox = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Features.InsertSnippet
{
    public class ShowInsertSnippetDialogCommand
    {
        public ProjectViewModel Project { get; set; }

        public ShowInsertSnippetDialogCommand(ProjectViewModel project)
        {
            Project = project;
        }
    }

    public class ShowInsertSnippetDialogCommandHandler : Command
    {
        /// <summary>
        /// Execute fills this before InsertSnippet reads it, so InsertSnippet depends on that
        /// order.
        /// </summary>
        private InsertSnippetSettings _snippetSettings;
        private readonly ShowInsertSnippetDialogCommand _command;
        private readonly SchemaDesigner _schemaDesigner;
        private readonly IMessenger _messenger;

        public ShowInsertSnippetDialogCommandHandler(ShowInsertSnippetDialogCommand command, SchemaDesigner schemaDesigner, IMessenger messenger)
        {
            _command = command;
            _schemaDesigner = schemaDesigner;
            _messenger = messenger;
        }

        public override void Execute()
        {
            _snippetSettings = GetSnippetSettings();

            if (_snippetSettings == null)
                return;

            try
            {
                InsertSnippet();
            }
            catch (ContainsBannedComponentException ex)
            {
                WpfMessageBox.WpfMessageBox.Show(ex.Message, DoPasteClipboardSchemaItemsCommandResources.ContainsBannedComponentException_MessageTitle, WpfMessageBox.WpfMessageBoxButton.OK, WpfMessageBox.WpfMessageBoxImage.Warning, WpfMessageBox.WpfMessageBoxResult.OK);
            }
        }

        private InsertSnippetSettings GetSnippetSettings()
        {
            return Query(new InsertSnippetSettingsQueryHandler(new InsertSnippetSettingsQuery()));
        }

        private void InsertSnippet()
        {
            ExecuteCommand(new InsertSnippetCommandHandler(new InsertSnippetCommand(_snippetSettings, _command.Project, GetPastePosition()), _schemaDesigner, _messenger));
        }

        private Point GetPastePosition()
        {
            // Uses the mouse position of the last context menu when one is recorded, otherwise the
            // default position from DefaultPasteStartPositionQuery for this designer.
            var pasteStartPosition = _schemaDesigner.LastContextMenuMousePosition;

            if (!pasteStartPosition.HasValue)
                return Query(new DefaultPasteStartPositionQueryHandler(new DefaultPasteStartPositionQuery(_schemaDesigner)));

            return pasteStartPosition.GetValueOrDefault();
        }
    }
}
