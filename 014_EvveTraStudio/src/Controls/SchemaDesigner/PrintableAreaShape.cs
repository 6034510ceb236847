/*
 * Draws a printable area on the schema canvas as a thin gray outline with rounded corners, sized
 * from the node's Info width and height. InternalCreateVisual builds a canvas holding one
 * rectangle. GetPreferredBounds supplies the rectangle's size and also writes the bounding and
 * selectable sizes back to the node. Selection draws nothing different, since InternalUpdateVisual
 * is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;


namespace EvveTra.Studio.Controls.SchemaDesigner
{
    internal class PrintableAreaShape : SchemaShape
    {
        private static Brush UnSelectedStroke => new SolidColorBrush(Colors.DarkGray);

        private static Brush PrintableStroke => new SolidColorBrush(Colors.DarkGray);

        protected Rectangle Rectangle { get; private set; }

        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            var canvas = new Canvas();
            canvas.SetValue(UIElement.ClipToBoundsProperty, false);

            Rectangle = CreateRectangle();
            Canvas.SetLeft(Rectangle, 0);
            Canvas.SetTop(Rectangle, 0);
            canvas.Children.Add(Rectangle);

            UpdateVisual(null);

            return canvas;
        }

        private Rectangle CreateRectangle()
        {
            // Each dimension is read through GetPreferredBounds and truncated to int, so an Info
            // width of 80.9 gives an 80-wide rectangle.
            var visual = new Rectangle
            {
                Width = (int)GetPreferredBounds().Width,
                Height = (int)GetPreferredBounds().Height
            };

            visual.Stroke = UnSelectedStroke;
            visual.StrokeThickness = 0.2;
            visual.RadiusX = 0.5;
            visual.RadiusY = 0.5;

            return visual;
        }
        public PrintableAreaShape(PrintableAreaNodeViewModel node, VirtualCanvas parent) : base(node, parent)
        {
        }

        protected override void InternalDisposeVisual()
        {
            base.InternalDisposeVisual();
            // With the rectangle cleared, PrepareVisualForPrint must not run until a visual is
            // created again.
            Rectangle = null;
        }

        protected override void InternalUpdateVisual()
        {
        }

        protected virtual string GetTooltipText()
        {
            return null;
        }

        public override void PrepareVisualForPrint()
        {
            Rectangle.Stroke = PrintableStroke;
        }

        /// <summary>
        /// Besides returning a rect at the item's X and Y, this copies Info's width and height into
        /// the node's bounding and selectable sizes on every call.
        /// </summary>
        protected override Rect GetPreferredBounds()
        {
            var prinatbleAreaNode = (PrintableAreaNodeViewModel)Item;

            prinatbleAreaNode.BoundingWidth = prinatbleAreaNode.Info.Width;
            prinatbleAreaNode.BoundingHeight = prinatbleAreaNode.Info.Height;
            prinatbleAreaNode.SelectableHeight = prinatbleAreaNode.Info.Height;
            prinatbleAreaNode.SelectableWidth = prinatbleAreaNode.Info.Width;
            return new Rect(Item.X, Item.Y, prinatbleAreaNode.Info.Width, prinatbleAreaNode.Info.Height);
        }
    }
}
