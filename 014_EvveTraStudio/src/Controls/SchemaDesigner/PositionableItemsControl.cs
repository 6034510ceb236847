/*
 * Items control for the schema designer that wraps each item that is not already a
 * PositionableItem in a new PositionableItem, copying SnapToGrid when the container is created, so
 * a later change reaches only containers made afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    public class PositionableItemsControl : ItemsControl
    {
        static PositionableItemsControl()
        {
        }

        public PositionableItemsControl()
        {
            SnapToGrid = true;
        }

        public bool SnapToGrid { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PositionableItem {SnapToGrid = SnapToGrid};
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is PositionableItem;
        }
    }
}
