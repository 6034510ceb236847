/*
 * Saves the selected schema items to a file as a JSON snippet. A banned-component check runs on
 * the selected component nodes first. The selection is then turned into a clipboard schema by a
 * query, and that object is serialized with Newtonsoft.Json and written to Path.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.IO;
using EvveTra.Studio.Model;
using EvveTra.Studio.Model.Resources;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvveTra.Studio.Features.SaveSnippet
{
    public class SaveSnippetCommand : Command
    {
        private ClipboardSchema _clipboardSchema = null!;

        public string Path { get; set; } = null!;
        public IEnumerable<object> SelectedItems { get; set; } = null!;

        public bool IgnoreComponentsInSchema { get; set; }

        public override void Execute()
        {
            CheckForBannedComponents();
            GetClipboardSchema();
            SaveSchemaToFile();
        }

        public void CheckForBannedComponents()
        {
            // Only ComponentNodeViewModel items reach the check; other selected items still go
            // into the clipboard schema.
            ExecuteCommand(new CheckForBannedComponentsCommandHandler(new CheckForBannedComponentsCommand(SelectedItems.OfType<ComponentNodeViewModel>().Select(c => c.ComponentNode), IgnoreComponentsInSchema,null)));
        }

        private void GetClipboardSchema()
        {
            _clipboardSchema = Query(new ClipboardSchemaQuery { Items = SelectedItems });
        }

        private void SaveSchemaToFile()
        {
            var fileContent = JsonConvert.SerializeObject(_clipboardSchema);

            // WriteAllText replaces any existing file at Path.
            File.WriteAllText(Path, fileContent);
        }
    }
}
