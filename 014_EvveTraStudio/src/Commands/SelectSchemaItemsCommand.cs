/*
 * Replaces the selection with the given items. The selection is cleared through
 * DeselectAllSchemaItemsCommand, then each item is added in enumeration order through
 * AddSchemaItemToSelectionCommand. Clearing must come first, or the new items would be deselected
 * too. Items has no default, so it must be set before Execute runs.
 */
using System.Collections.Generic;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class SelectSchemaItemsCommand : Command
    {
        public IEnumerable<object> Items { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            DeselectAll();
            SelectItems();
        }

        private void DeselectAll()
        {
            ExecuteCommand(new DeselectAllSchemaItemsCommand
            {
                SchemaDesigner = SchemaDesigner
            });
        }

        private void SelectItems()
        {
            foreach (var item in Items)
            {
                AddItemToSelection(item);
            }
        }

        private void AddItemToSelection(object item)
        {
            ExecuteCommand(new AddSchemaItemToSelectionCommand
            {
                Item = item,
                SchemaDesigner = SchemaDesigner
            });
        }
    }
}
