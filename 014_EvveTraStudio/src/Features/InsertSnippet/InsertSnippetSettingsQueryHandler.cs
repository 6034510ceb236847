/*
 * Asks the user for a snippet file and then for copy options, using two modal dialogs, and builds
 * InsertSnippetSettings from the answers. Cancelling either dialog leaves Result unset.
 */
using System.Windows;
using EvveTra.Studio.Core.Queries;
using Microsoft.Win32;

namespace EvveTra.Studio.Features.InsertSnippet
{
    public class InsertSnippetSettingsQueryHandler : Query<InsertSnippetSettings>
    {
        private string _snippetFilePath;
        private readonly InsertSnippetSettingsQuery _query;

        public InsertSnippetSettingsQueryHandler(InsertSnippetSettingsQuery query)
        {
            _query = query;
        }

        public override void Execute()
        {
            _snippetFilePath = GetSnippetFilePath();
            
            // A cancelled file dialog ends the query before the options window is shown.
            if (_snippetFilePath == null)
            {
                return;
            }

            var model = new SettingsWindowModel();
            var settingsWindow = new SettingsWindow(model) {Owner = Application.Current.MainWindow};
            // ShowDialog returns a nullable bool, so anything but true, including null, counts as
            // a cancel.
            if (settingsWindow.ShowDialog() != true)
            {
                return;
            }
            
            // The window asks whether not to copy names, so that value is inverted here, while the
            // stroke-color option keeps its negative sense.
            Result = new InsertSnippetSettings
            {
                SnippetFilePath = _snippetFilePath,
                CopyChannelAndUnitNames = !model.DontCopyChannelAndUnitNames,
                DontCopyConnectionStrokeColors = model.DontCopyConnectionStrokeColors
            };
        }

        private string GetSnippetFilePath()
        {
            var openFileDialog = new OpenFileDialog
            {
                AddExtension = true,
                DefaultExt = ".ebs",
                Filter = "EvveTra snippets (.ebs)|*.ebs"
            };
            var showDialog = openFileDialog.ShowDialog();

            if (showDialog != true)
            {
                return null;
            }

            return openFileDialog.FileName;
        }
    }
}
