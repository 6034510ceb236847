/*
 * Deselects one object: a schema item has its IsSelected flag cleared, and any object is removed
 * from the designer's SelectedItems. Item is typed as object, so the flag step is skipped for
 * other types. An item that is not in the list leaves SelectedItems unchanged.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class DeselectSchemaItemCommand : Command
    {
        public object Item { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            UnmarkAsSelectedIfPossible();
            RemoveFromSelectedItemsIfNeeded();
        }

        private void UnmarkAsSelectedIfPossible()
        {
            if (Item is not SchemaItemViewModel schemaItem)
            {
                return;
            }

            schemaItem.IsSelected = false;
        }

        private void RemoveFromSelectedItemsIfNeeded()
        {
            if (!SchemaDesigner.SelectedItems.Contains(Item))
            {
                return;
            }

            SchemaDesigner.SelectedItems.Remove(Item);
        }
    }
}
