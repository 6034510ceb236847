using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveTra.Wpf.Controls.Gestures
{
    /// <summary>
    /// Zoom and scroll offset of a canvas: the canvas is scaled by Zoom and moved by -Offset
    /// (Offset is in zoomed pixels). The canvas is the target of the first RectangleSelectionGesture
    /// made with this zoom; the mouse wheel with Ctrl zooms it by ZoomStepNormal, or by ZoomStepShift
    /// with Shift as well.
    /// </summary>
    public class MapZoom
    {
        private readonly ScaleTransform _scale = new ScaleTransform(1, 1);
        private readonly TranslateTransform _translate = new TranslateTransform();
        private FrameworkElement _target;
        private double _zoom = 1;
        private Point _offset;

        public double Zoom
        {
            get => _zoom;
            set
            {
                _zoom = value;
                _scale.ScaleX = _scale.ScaleY = value;
            }
        }

        /// <summary>Raised after a zoom by the mouse wheel or to a rectangle.</summary>
        public event Action ZoomFinished;

        public double MinZoom { get; set; }

        public double MaxZoom { get; set; } = double.MaxValue;

        public double ZoomStepNormal { get; set; } = 0.1;

        public double ZoomStepShift { get; set; } = 0.01;

        public Point Offset
        {
            get => _offset;
            set
            {
                _offset = value;
                _translate.X = -value.X;
                _translate.Y = -value.Y;
            }
        }

        /// <summary>
        /// Zooms and scrolls so that rect (in canvas coordinates) fills the view.
        /// </summary>
        public void ZoomToRect(Rect rect)
        {
            var viewport = ViewportSize;
            if (rect.Width <= 0 || rect.Height <= 0 || viewport.Width <= 0 || viewport.Height <= 0)
                return;

            Zoom = Clamp(Math.Min(viewport.Width / rect.Width, viewport.Height / rect.Height));
            Offset = new Point(rect.X * Zoom, rect.Y * Zoom);
            ZoomFinished?.Invoke();
        }

        /// <summary>
        /// Zooms to newZoom keeping the point at the centre of the view in place.
        /// </summary>
        public void ZoomToViewPortCenter(double newZoom)
        {
            var viewport = ViewportSize;
            var centre = new Point(viewport.Width / 2, viewport.Height / 2);
            var canvasPoint = new Point((Offset.X + centre.X) / Zoom, (Offset.Y + centre.Y) / Zoom);

            Zoom = Clamp(newZoom);
            Offset = new Point(canvasPoint.X * Zoom - centre.X, canvasPoint.Y * Zoom - centre.Y);
        }

        internal void Attach(FrameworkElement target)
        {
            if (_target != null)
                return;

            _target = target;
            var transform = new TransformGroup();
            transform.Children.Add(_scale);
            transform.Children.Add(_translate);
            target.RenderTransform = transform;
            // The wheel is taken on the view around the canvas, which covers the empty spots.
            ((UIElement)target.Parent ?? target).PreviewMouseWheel += Target_PreviewMouseWheel;
        }

        private Size ViewportSize => (_target?.Parent as FrameworkElement ?? _target)?.RenderSize ?? Size.Empty;

        private double Clamp(double zoom) => Math.Max(MinZoom, Math.Min(MaxZoom, zoom));

        private void Target_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                return;

            var step = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? ZoomStepShift : ZoomStepNormal;
            ZoomToViewPortCenter(Zoom + Math.Sign(e.Delta) * step);
            e.Handled = true;
            ZoomFinished?.Invoke();
        }
    }
}
