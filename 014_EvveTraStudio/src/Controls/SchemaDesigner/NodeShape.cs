/*
 * Base for schema node shapes that draw as a bordered box with centred text supplied by the
 * subclass. Preferred bounds grow to fit that text and are written back to the node view model.
 * Creating the visual builds the border and text, fills them, and attaches a drag gesture that a
 * schema-wide drag cancel can abort. Disposal detaches that subscription.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvveTra.Studio.Controls.SchemaDesigner.Gestures;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    abstract class NodeShape : SchemaShape
    {
        private DragGesture _drag;

        public Brush Fill { get; protected set; }
        public Brush SelectedFill { get; protected set; }
        public Brush BorderBrush { get; protected set; }

        public Border BodyElement { get; private set; }
        protected TextBlock TextElement { get; private set; }

        protected NodeShape(ViewModels.SchemaNodeViewModel node, VirtualCanvas parent)
            : base(node, parent)
        {
            Fill = Brushes.White;
            SelectedFill = new SolidColorBrush(Color.FromRgb(186, 228, 239));
            BorderBrush = Brushes.Black;
        }

        protected override Rect GetPreferredBounds()
        {
            var rect = base.GetPreferredBounds();
            var textSize = MeasureText(GetNodeText());
            // Sizes are snapped to even numbers with two units of horizontal margin. Text
            // measuring 13.3 x 7.4 gives width 7*2+2 = 16 and height 4*2 = 8, each raised to the
            // base bounds if those are larger.
            var shapeHeight = System.Math.Round(textSize.Height / 2) * 2;

            var size = new Size(System.Math.Max(rect.Width, System.Math.Round(textSize.Width / 2) * 2 + 2),
                                System.Math.Max(rect.Height, shapeHeight));

            var node = (ViewModels.SchemaNodeViewModel)Item;
            // The computed size is stored on the node view model as well as returned.
            node.BoundingWidth = size.Width;
            node.BoundingHeight = size.Height;

            return new Rect(rect.Location, size);
        }

        protected abstract string GetNodeText();


        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            var body = new Border
            {
                Width = Bounds.Width,
                Height = Bounds.Height,
                BorderThickness = new Thickness(0.1),
                BorderBrush = BorderBrush
            };
            BodyElement = body;

            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };
            TextElement = text;

            body.Child = text;

            // InternalUpdateVisual reads BodyElement and TextElement, so both are assigned before
            // the visual is first updated.
            UpdateVisual(null);

            _drag = new NodeDragGesture(this, body);
            Item.Schema.DragCancelled += Schema_DragCancelled;

            return body;
        }

        private void Schema_DragCancelled()
        {
            _drag.Cancel();
        }

        protected override void InternalDisposeVisual()
        {
            base.InternalDisposeVisual();

            _drag = null;
            // Unsubscribing keeps a later schema drag cancel from reaching a gesture that has been
            // dropped.
            Item.Schema.DragCancelled -= Schema_DragCancelled;
            BodyElement = null;
        }

        protected override void InternalUpdateVisual()
        {
            BodyElement.Background = Item.IsSelected ? SelectedFill : Fill;
            // A null tooltip, which is the default, shows no tooltip.
            BodyElement.ToolTip = GetTooltipText();
            TextElement.Text = GetNodeText();
        }

        protected virtual string GetTooltipText()
        {
            return null;
        }
    }
}
