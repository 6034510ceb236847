/*
 * Clears the selection by running DeselectSchemaItemCommand for each selected
 * InfrastructureViewModel. Selected objects of other types are left in place. ToArray snapshots
 * the items, because each deselect removes its item from SelectedItems while the loop runs.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Commands
{
    public class DeselectAllSchemaItemsCommand : Command
    {
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            var selectedItems = SchemaDesigner.SelectedItems.OfType<InfrastructureViewModel>();

            foreach (var item in selectedItems.ToArray())
            {
                DeselectItem(item);
            }
        }

        private void DeselectItem(InfrastructureViewModel item)
        {
            ExecuteCommand(new DeselectSchemaItemCommand
            {
                Item = item,
                SchemaDesigner = SchemaDesigner,
            });
        }
    }
}
