/*
 * Draws a resizable, draggable rectangle node on the schema canvas as a thin dashed outline that
 * turns light blue, with a faint gray fill, when selected. InternalCreateVisual stacks a
 * transparent wide border under the rectangle on one canvas, makes the rectangle the resize
 * adorner element, and attaches a NodeDragGesture to the canvas. The schema's DragCancelled event
 * is subscribed at creation and unsubscribed in InternalDisposeVisual, so create and dispose must
 * come in pairs. Resize writes the new size into the node's Info and shifts its position, and
 * GetPreferredBounds reads that size back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using EvveTra.Studio.Controls.SchemaDesigner.Gestures;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    internal class RectangleShape : SchemaShape
    {
        private DragGesture _drag;
        /// <summary>
        /// Each access builds a new brush, and opacity 0.15 keeps the selected fill faint.
        /// </summary>
        private static Brush SelectedFill
        {
            get
            {
                var result = new SolidColorBrush(Colors.LightGray);
                result.Opacity = 0.15;
                return result;
            }
        }

        private static Brush SelectedStroke => new SolidColorBrush(Color.FromRgb(186, 228, 239));

        private static Brush UnSelectedStroke => new SolidColorBrush(Colors.Black);

        protected Rectangle Rectangle { get; private set; }

        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            var canvas = new Canvas();
            canvas.SetValue(UIElement.ClipToBoundsProperty, false);

            Rectangle = CreateRectangle();
            // The rectangle sits 1 unit in from the border's corner, so the slightly larger border
            // reaches out around it.
            Canvas.SetLeft(Rectangle, 1);
            Canvas.SetTop(Rectangle, 1);
            ResizeAdornerElement = Rectangle;

            // The border is added first so it lies beneath the rectangle. Its transparent brush is
            // invisible but still hit-testable in WPF, which widens the area that catches the
            // mouse.
            canvas.Children.Add(CreateBorder());
            canvas.Children.Add(Rectangle);

            UpdateVisual(null);

            // The gesture is kept in a field so Schema_DragCancelled can cancel an active drag.
            _drag = new NodeDragGesture(this, canvas);
            Item.Schema.DragCancelled += Schema_DragCancelled;

            return canvas;
        }

        private Border CreateBorder()
        {
            return new Border
            {
                Width = GetWideBorderWidth(),
                Height = GetWideBorderHeight(),
                BorderThickness = new Thickness(2.5),
                BorderBrush = Brushes.Transparent
            };
        }

        /// <summary>
        /// Scales the width up by a factor that shrinks as the width grows, from 10% below 22 down
        /// to 0.5% from 275 on. For example, 50 falls in the 40 to 60 band and gives 52. Only NaN
        /// reaches the final return, because every comparison is false for it.
        /// </summary>
        private double GetWideBorderWidth()
        {
            var width = Bounds.Width;
            if (width < 22)
            {
                return width * 1.1;
            }

            if (width >= 22 && width < 25)
            {
                return width * 1.07;
            }

            if (width >= 25 && width < 30)
            {
                return width * 1.06;
            }

            if (width >= 30 && width < 40)
            {
                return width * 1.05;
            }

            if (width >= 40 && width < 60)
            {
                return width * 1.04;
            }

            if (width >= 60 && width < 75)
            {
                return width * 1.03;
            }

            if (width >= 75 && width < 115)
            {
                return width * 1.02;
            }

            if (width >= 115 && width < 275)
            {
                return width * 1.01;
            }

            if (width >= 275)
            {
                return width * 1.005;
            }

            return width;
        }

        /// <summary>
        /// Uses the same banding as the width but with more steps: below 12 the height grows by
        /// 15%, and 20 falls in the 12 to 22 band, giving 22. Only NaN falls through to the
        /// unscaled return.
        /// </summary>
        private double GetWideBorderHeight()
        {
            var height = Bounds.Height;
            if (height < 12)
            {
                return height * 1.15;
            }
            if (height >= 12 && height < 22)
            {
                return height * 1.1;
            }

            if (height >= 22 && height < 26)
            {
                return height * 1.08;
            }

            if (height >= 26 && height < 32)
            {
                return height * 1.07;
            }

            if (height >= 32 && height < 36)
            {
                return height * 1.06;
            }

            if (height >= 36 && height < 42)
            {
                return height * 1.05;
            }

            if (height >= 42 && height < 50)
            {
                return height * 1.04;
            }

            if (height >= 50 && height < 60)
            {
                return height * 1.03;
            }

            if (height >= 60 && height < 75)
            {
                return height * 1.02;
            }

            if (height >= 75 && height < 275)
            {
                return height * 1.01;
            }

            if (height >= 275)
            {
                return height * 1.005;
            }

            return height;
        }
        private Rectangle CreateRectangle()
        {
            var visual = new Rectangle
            {
                Width = (int)GetPreferredBounds().Width,
                Height = (int)GetPreferredBounds().Height
            };

            visual.Stroke = UnSelectedStroke;
            visual.StrokeThickness = 0.2;
            // The dash is 1.5 and the gap is 1, both measured in multiples of the stroke
            // thickness.
            visual.StrokeDashArray = new DoubleCollection()
            {
                1.5,1
            };
            visual.RadiusX = 0.5;
            visual.RadiusY = 0.5;

            return visual;
        }
        public RectangleShape(RectangleNodeViewModel node, VirtualCanvas parent) : base(node, parent)
        {
        }

        private void Schema_DragCancelled()
        {
            _drag.Cancel();
        }

        protected override void InternalDisposeVisual()
        {
            // Detaching from DragCancelled stops the schema from holding and calling this shape
            // after its drag gesture is gone.
            base.InternalDisposeVisual();

            _drag = null;

            Item.Schema.DragCancelled -= Schema_DragCancelled;

            Rectangle = null;
            ResizeAdornerElement = null;
        }

        /// <summary>
        /// Only selection changes the look here, by swapping fill and stroke; size is left
        /// untouched.
        /// </summary>
        protected override void InternalUpdateVisual()
        {
            if (Item.IsSelected)
            {
                Rectangle.Fill = SelectedFill;
                Rectangle.Stroke = SelectedStroke;
            }
            else
            {
                Rectangle.Fill = null;
                Rectangle.Stroke = UnSelectedStroke;
            }
        }

        protected virtual string GetTooltipText()
        {
            return null;
        }

        protected override Rect GetPreferredBounds()
        {
            var rectangleNode = (RectangleNodeViewModel) Item;

            rectangleNode.BoundingWidth = rectangleNode.Info.Width;
            rectangleNode.BoundingHeight = rectangleNode.Info.Height;
            rectangleNode.SelectableHeight = rectangleNode.Info.Height;
            rectangleNode.SelectableWidth = rectangleNode.Info.Width;
            return new Rect(Item.X, Item.Y, rectangleNode.Info.Width, rectangleNode.Info.Height);
        }

        /// <summary>
        /// The item shifts by the delta and Info takes the new size, which GetPreferredBounds later
        /// reads back as the bounds.
        /// </summary>
        protected override void Resize(Size size, Vector deltaChangedPosition)
        {
            Item.X += deltaChangedPosition.X;
            Item.Y += deltaChangedPosition.Y;
            var rectangleNode = (RectangleNodeViewModel) Item;

            rectangleNode.Info.Width = size.Width;
            rectangleNode.Info.Height = size.Height;
        }
    }
}
