/*
 * A translucent blue rectangle sized to a bounding box for drag feedback. Its alpha of 50 out of
 * 255 keeps what lies beneath it visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    public class NodeDragFeedbackVisual : Border
    {
        public NodeDragFeedbackVisual(Rect boundingBox)
        {
            Width = boundingBox.Width;
            Height = boundingBox.Height;
            Background = new SolidColorBrush(Color.FromArgb(50, 64, 64, 208));
        }
    }
}
