/*
 * Maps each schema item view model to its shape class, binding every shape to the single canvas
 * given at construction.
 */
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    class SchemaShapeFactory
    {
        private readonly VirtualCanvas virtualCanvas;
        public SchemaShapeFactory(VirtualCanvas virtualCanvas)
        {
            this.virtualCanvas = virtualCanvas;
        }

        public SchemaShape CreateShape(SchemaItemViewModel item)
        {
            // Types are compared exactly rather than with is, so an item whose runtime type is not
            // one of the listed classes falls through every branch even if it derives from one of
            // them.
            if (item.GetType() == typeof(ConnectionViewModel))
                return new ConnectionShape(item as ConnectionViewModel, virtualCanvas);

            if (item.GetType() == typeof(ComponentNodeViewModel))
                return new ComponentShape(item as ComponentNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(ChannelNodeViewModel))
                return new ChannelShape(item as ChannelNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(UnitNodeViewModel))
                return new UnitShape(item as UnitNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(PortalNodeViewModel))
                return new PortalShape(item as PortalNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(ConnectionSplitterNodeViewModel))
                return new ConnectionSplitterShape(item as ConnectionSplitterNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(RectangleNodeViewModel))
                return new RectangleShape(item as RectangleNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(TextBoxNodeViewModel))
                return new TextBoxShape(item as TextBoxNodeViewModel, virtualCanvas);

            if (item.GetType() == typeof(PrintableAreaNodeViewModel))
                return new PrintableAreaShape(item as PrintableAreaNodeViewModel, virtualCanvas);

            // Any unlisted item type yields null, so callers receive no shape for it.
            return null;
        }
    }
}
