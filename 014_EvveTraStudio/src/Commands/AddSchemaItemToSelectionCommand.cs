/*
 * Marks one item as selected on the schema designer. A schema item view model gets its IsSelected
 * flag set, and any item is then appended to the designer's SelectedItems unless already there.
 */
using System;
using System.Windows;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class AddSchemaItemToSelectionCommand : Core.Commands.Command
    {
        public object Item { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            MarkAsSelectedIfPossible();
            AddToSelectedItemsIfNeeded();
        }

        private void MarkAsSelectedIfPossible()
        {
            if (!(Item is SchemaItemViewModel selectedItem))
            {
                return;
            }
            selectedItem.IsSelected = true;
        }

        private void AddToSelectedItemsIfNeeded()
        {
            // The Contains check keeps SelectedItems free of duplicates, so running the command
            // twice for the same item leaves one entry.
            if (SchemaDesigner.SelectedItems.Contains(Item))
            {
                return;
            }
            SchemaDesigner.SelectedItems.Add(Item);
        }
    }
}
