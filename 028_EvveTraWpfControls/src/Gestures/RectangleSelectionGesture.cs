using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvveTra.Wpf.Controls.Gestures
{
    /// <summary>
    /// Rubber-band selection on a canvas with the left mouse button, started on the background
    /// (a press that nothing handled), with no modifier keys or only the allowed ones, while
    /// isEnabled() holds. A press and release without dragging raises Click instead of Selected.
    /// </summary>
    public class RectangleSelectionGesture
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft
        }

        private readonly Canvas _target;
        private readonly ModifierKeys _allowedModifiers;
        private readonly Func<bool> _isEnabled;
        private readonly Rectangle _band = new Rectangle
        {
            Stroke = Brushes.DodgerBlue,
            StrokeDashArray = new DoubleCollection { 2, 2 },
            Fill = new SolidColorBrush(Color.FromArgb(0x20, 0x1E, 0x90, 0xFF)),
            IsHitTestVisible = false
        };
        private Point? _start;
        private bool _dragging;

        public RectangleSelectionGesture(Canvas target, MapZoom zoom, ModifierKeys allowedModifiers, Func<bool> isEnabled)
        {
            _target = target;
            _allowedModifiers = allowedModifiers;
            _isEnabled = isEnabled;
            zoom.Attach(target);

            // The press is taken on the view around the canvas: the content canvas has no
            // background of its own, so a press on an empty spot reaches only its parent. Moves
            // and the release come to the canvas, which captures the mouse.
            ((UIElement)target.Parent ?? target).MouseLeftButtonDown += Target_MouseLeftButtonDown;
            target.MouseMove += Target_MouseMove;
            target.MouseLeftButtonUp += Target_MouseLeftButtonUp;
        }

        /// <summary>
        /// True: positions and the selected rectangle are in the zoomed canvas's own coordinates;
        /// false: in the coordinates of the view around it.
        /// </summary>
        public bool ZoomSelection { get; set; }

        public event Action<Point> Click;

        public event Action<Rect, Direction> Selected;

        /// <summary>
        /// Raised on each mouse move while the band is dragged.
        /// </summary>
        public event Action SelectionRectangleChanged;

        private Point Position(MouseEventArgs e) => e.GetPosition(ZoomSelection ? _target : (IInputElement)(_target.Parent as UIElement ?? _target));

        private void Target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled || !_isEnabled() || (Keyboard.Modifiers & ~_allowedModifiers) != 0)
                return;

            _start = Position(e);
            _dragging = false;
            _target.CaptureMouse();
        }

        private void Target_MouseMove(object sender, MouseEventArgs e)
        {
            if (_start == null)
                return;

            var start = _start.Value;
            var current = Position(e);
            if (!_dragging)
            {
                if (Math.Abs(current.X - start.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(current.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;

                _dragging = true;
                _target.Children.Add(_band);
            }

            var band = new Rect(start, current);
            var topLeft = ZoomSelection ? band.TopLeft : ((UIElement)_target.Parent ?? _target).TranslatePoint(band.TopLeft, _target);
            var bottomRight = ZoomSelection ? band.BottomRight : ((UIElement)_target.Parent ?? _target).TranslatePoint(band.BottomRight, _target);
            Canvas.SetLeft(_band, topLeft.X);
            Canvas.SetTop(_band, topLeft.Y);
            _band.Width = Math.Abs(bottomRight.X - topLeft.X);
            _band.Height = Math.Abs(bottomRight.Y - topLeft.Y);

            SelectionRectangleChanged?.Invoke();
        }

        private void Target_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_start == null)
                return;

            var start = _start.Value;
            var end = Position(e);
            _start = null;
            _target.ReleaseMouseCapture();

            if (!_dragging)
            {
                Click?.Invoke(end);
                return;
            }

            _dragging = false;
            _target.Children.Remove(_band);
            Selected?.Invoke(new Rect(start, end), end.X >= start.X ? Direction.LeftToRight : Direction.RightToLeft);
        }
    }
}
