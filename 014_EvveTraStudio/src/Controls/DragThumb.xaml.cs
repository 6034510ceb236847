/*
 * Thumb subclass that adds no behaviour of its own.
 */
using System.Windows.Controls.Primitives;

namespace EvveTra.Studio.Controls
{
    public class DragThumb : Thumb
    {
        public DragThumb()
            : base()
        {
        }
    }
}
