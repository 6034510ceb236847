using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Wpf.Controls
{
    /// <summary>
    /// An item that the VirtualCanvas draws: it creates its visual on demand, placed at Bounds
    /// (canvas coordinates), and drops it when told to.
    /// </summary>
    public interface IVirtualChild
    {
        Rect Bounds { get; }

        UIElement Visual { get; }

        UIElement CreateVisual(VirtualCanvas parent);

        void DisposeVisual();

        /// <summary>
        /// Called on the created visual before it is moved to a printable canvas.
        /// </summary>
        void PrepareVisualForPrint();
    }

    /// <summary>
    /// Canvas that draws a list of IVirtualChild items: ContentCanvas holds the children's visuals,
    /// Foreground (above it, in the same coordinates) holds temporary visuals such as drag
    /// feedback. Visuals are created when a child is added and rebuilt on RebuildVisuals; between
    /// BeginBatchUpdate and EndBatchUpdate nothing is drawn until the end.
    /// </summary>
    public class VirtualCanvas : Canvas
    {
        private int _batchDepth;

        public VirtualCanvas()
        {
            ContentCanvas = new Canvas();
            Foreground = new Canvas { IsHitTestVisible = false };
            Children.Add(ContentCanvas);
            Children.Add(Foreground);
            VirtualChildren.CollectionChanged += VirtualChildren_CollectionChanged;
        }

        public Canvas ContentCanvas { get; }

        public Canvas Foreground { get; }

        public ObservableCollection<IVirtualChild> VirtualChildren { get; } = new ObservableCollection<IVirtualChild>();

        public void AddVirtualChild(IVirtualChild child) => VirtualChildren.Add(child);

        public void RemoveVirtualChild(IVirtualChild child) => VirtualChildren.Remove(child);

        public void BeginBatchUpdate() => _batchDepth++;

        public void EndBatchUpdate()
        {
            if (_batchDepth > 0 && --_batchDepth == 0)
                RebuildVisuals();
        }

        /// <summary>
        /// Drops every visual and creates them again from the children, so changed bounds take
        /// effect.
        /// </summary>
        public void RebuildVisuals()
        {
            if (_batchDepth > 0)
                return;

            ContentCanvas.Children.Clear();
            foreach (var child in VirtualChildren)
            {
                child.DisposeVisual();
                Realize(child);
            }
        }

        /// <summary>
        /// Moves the visuals of the children inside area onto a new canvas of the area's size, for
        /// printing; the designer has to be redrawn afterwards.
        /// </summary>
        public Canvas GetPrintableCanvas(Rect area)
        {
            var printCanvas = new Canvas { Width = area.Width, Height = area.Height, ClipToBounds = true };

            foreach (var child in VirtualChildren.Where(c => c.Bounds.IntersectsWith(area)).ToList())
            {
                var visual = child.CreateVisual(this);
                child.PrepareVisualForPrint();
                ContentCanvas.Children.Remove(visual);
                SetLeft(visual, child.Bounds.X - area.X);
                SetTop(visual, child.Bounds.Y - area.Y);
                printCanvas.Children.Add(visual);
            }

            return printCanvas;
        }

        private void Realize(IVirtualChild child)
        {
            var visual = child.CreateVisual(this);
            SetLeft(visual, child.Bounds.X);
            SetTop(visual, child.Bounds.Y);
            ContentCanvas.Children.Add(visual);
        }

        private void VirtualChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ContentCanvas.Children.Clear();
                return;
            }

            foreach (IVirtualChild child in e.OldItems ?? new IVirtualChild[0])
            {
                if (child.Visual != null)
                    ContentCanvas.Children.Remove(child.Visual);
                child.DisposeVisual();
            }

            if (_batchDepth > 0)
                return;

            foreach (IVirtualChild child in e.NewItems ?? new IVirtualChild[0])
                Realize(child);
        }
    }
}
