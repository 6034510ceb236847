/*
 * Makes one item the whole selection. The selection is cleared first through
 * DeselectAllSchemaItemsCommand, then the item is added through AddSchemaItemToSelectionCommand;
 * reversing that order would deselect the item just added.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class SelectSchemaItemCommand : Command
    {
        public object Item { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            DeselectAll();
            AddItemToSelection();
        }

        private void DeselectAll()
        {
            ExecuteCommand(new DeselectAllSchemaItemsCommand
            {
                SchemaDesigner = SchemaDesigner
            });
        }

        private void AddItemToSelection()
        {
            ExecuteCommand(new AddSchemaItemToSelectionCommand
            {
                Item = Item,
                SchemaDesigner = SchemaDesigner
            });
        }
    }
}
