/*
 * Deletes the selected schema items through DeleteSchemaItemCommand, skipping selected objects of
 * other types. The selection is copied first, because each delete deselects its item and so
 * removes it from SelectedItems during the loop.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Commands
{
    public class DeleteSelectedSchemaItemsCommand : Command
    {
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            var items = SchemaDesigner.SelectedItems.OfType<SchemaItemViewModel>().ToArray();
            foreach (var item in items)
            {
                DeleteItem(item);
            }
        }

        private void DeleteItem(SchemaItemViewModel item)
        {
            ExecuteCommand(new DeleteSchemaItemCommand
            {
                Item = item,
                SchemaDesigner = SchemaDesigner
            });
        }
    }
}
