/*
 * Draws a connection as two polylines over the same points. A thin visible line shows the
 * connection, and a wider transparent line takes the mouse, shows the tooltip and forwards clicks
 * to the connection view model. Points are shifted into local coordinates using the bounds, which
 * are the bounding box of the connection path. Hovering or selecting highlights the thin line.
 * Selection also adds small circles at each breakpoint, and these circles are rebuilt on every
 * visual update.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    internal class ConnectionShape : SchemaShape
    {
        private Polyline line;
        private readonly ConnectionViewModel connection;
        private Canvas canvas;
        /// <summary>
        /// Holds the breakpoint circles now on the canvas, so they can be removed before redrawing.
        /// </summary>
        private readonly List<FrameworkElement> breakpointVisuals;

        public ConnectionShape(ConnectionViewModel connection, VirtualCanvas parent) : base(connection, parent)
        {
            breakpointVisuals = new List<FrameworkElement>();
            this.connection = connection;
        }

        protected override Size MinSize
        {
            get { return new Size(1, 1); }
        }

        protected override Rect GetPreferredBounds()
        {
            var connModel = Item as ConnectionViewModel;
            var path = connModel.ConnectionPath;
            // An empty path yields Rect.Empty. Otherwise the box spans the extreme coordinates:
            // points (2,3) and (6,1) give Rect(2, 1, 4, 2).
            if (!path.Any())
                return Rect.Empty;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = 0.0, maxY = 0.0;
            foreach (Point p in path)
            {
                if (p.X < minX)
                    minX = p.X;

                if (p.Y < minY)
                    minY = p.Y;

                if (p.X > maxX)
                    maxX = p.X;

                if (p.Y > maxY)
                    maxY = p.Y;
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            canvas = new Canvas();
            line = new Polyline
            {
                Stroke = connection.Stroke,
                StrokeThickness = 0.1,
                IsHitTestVisible = false
            };

            // Transparent but hit-testable and 0.6 wide, against 0.1 for the visible line, so the
            // connection is easier to hover and click.
            var wideLine = new Polyline
            {
                Stroke = Brushes.Transparent,
                StrokeThickness = 0.6,
                ToolTip = connection.Text
            };
            wideLine.MouseLeftButtonDown += line_MouseButtonDown;
            wideLine.MouseRightButtonDown += line_MouseButtonDown;
            wideLine.MouseEnter += wideLine_MouseEnter;
            wideLine.MouseLeave += wideLine_MouseLeave;

            // Both polylines share this collection. Each path point is made relative to Bounds.X
            // and Bounds.Y and lifted by 0.05.
            var points = new PointCollection();
            foreach (Point p in connection.ConnectionPath)
            {
                points.Add(new Point(p.X - Bounds.X, p.Y - Bounds.Y - 0.05));
            }
            line.Points = points;
            wideLine.Points = points;

            // The wide line is added first, so the thin visible line is drawn above it.
            canvas.Children.Add(wideLine);
            canvas.Children.Add(line);

            UpdateVisual(null);
            return canvas;
        }

        private void CreateBreakPointVisuals()
        {
            foreach (var breakpoint in connection.Breakpoints)
            {
                var breakpointVisual = CreateBreakpointVisual(breakpoint);
                canvas.Children.Add(breakpointVisual);
                breakpointVisuals.Add(breakpointVisual);
            }
        }

        private void RemoveBreakpointVisuals()
        {
            foreach (var breakpointVisual in breakpointVisuals)
            {
                canvas.Children.Remove(breakpointVisual);
            }
            breakpointVisuals.Clear();
        }

        private FrameworkElement CreateBreakpointVisual(BreakpointViewModel breakpoint)
        {
            var ellipse = new Ellipse {Width = 0.8, Height = 0.8, Stroke = Brushes.Black, StrokeThickness = 0.05, Fill = Brushes.White, IsHitTestVisible = false };
            // Centres the 0.8-unit circle on the breakpoint in local coordinates. A breakpoint at
            // (10, 5) with bounds at (8, 4) gives left 1.6 and top 0.6.
            Canvas.SetLeft(ellipse, breakpoint.X - Bounds.X - (ellipse.Width / 2));
            Canvas.SetTop(ellipse, breakpoint.Y - Bounds.Y - (ellipse.Height / 2));
            return ellipse;
        }

        protected override bool PropertyChangeAffectsBounds(string propertyName)
        {
            // A changed ConnectionPath changes the bounding box computed in GetPreferredBounds.
            return base.PropertyChangeAffectsBounds(propertyName) || propertyName == "ConnectionPath";
        }

        protected override void InternalUpdateVisual()
        {
            // Old breakpoint circles are always removed first, so repeated updates do not stack
            // duplicates. New circles are created only while the connection is selected.
            RemoveBreakpointVisuals();
            if (connection.IsSelected)
            {
                line.Stroke = Brushes.LightBlue;
                line.StrokeThickness = 0.2;
                CreateBreakPointVisuals();
            }
            else
            {
                line.Stroke = connection.Stroke;
                line.StrokeThickness = 0.1;
            }
        }

        private void wideLine_MouseEnter(object sender, MouseEventArgs e)
        {
            line.Stroke = Brushes.LightBlue;
            line.StrokeThickness = 0.2;
        }

        private void wideLine_MouseLeave(object sender, MouseEventArgs e)
        {
            // A selected connection keeps its highlight when the pointer leaves.
            if (connection.IsSelected) return;
            
            line.Stroke = connection.Stroke;
            line.StrokeThickness = 0.1;
        }

        private void line_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            var connection = Item as ConnectionViewModel;
            // Takes the click position relative to the parent's content canvas and passes it, with
            // the current modifier keys, to HandleClick.
            Point p = e.GetPosition(Parent.ContentCanvas);
            connection?.HandleClick(p, Keyboard.Modifiers, e);
        }
    }
}
