/*
 * Previews a breakpoint drag as a thin black polyline copied from the connection path. MoveTo
 * overwrites the one vertex being moved and keeps its last value in NewBreakPointPosition.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    public class BreakPointMoveFeedback
    {
        private readonly int _pointBeingMovedIx;

        public Polyline Line { get; private set; }
        public Point NewBreakPointPosition { get; private set; }

        public BreakPointMoveFeedback(ConnectionViewModel connection, BreakpointViewModel breakPoint)
        {
            Line = new Polyline
            {
                Stroke = Brushes.Black,
                StrokeThickness = 0.1,
                Points = new PointCollection(connection.ConnectionPath)
            };

            // The vertex index is found once, by value equality on the first matching point. Every
            // later MoveTo writes to that same slot.
            _pointBeingMovedIx = Line.Points.IndexOf(breakPoint.WinPoint);
        }

        public void MoveTo(Point newPosition)
        {
            NewBreakPointPosition = new Point(newPosition.X, newPosition.Y);
            Line.Points[_pointBeingMovedIx] = NewBreakPointPosition;
        }
    }
}
