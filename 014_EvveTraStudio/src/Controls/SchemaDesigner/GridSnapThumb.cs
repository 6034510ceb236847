/*
 * Rounds the thumb's measured size up to whole units, so a measured 10.2 x 7.0 becomes 11 x 7.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    using Math = System.Math;
    public class GridSnapThumb : Thumb
    {
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            var newSize = new Size(Math.Ceiling(size.Width), Math.Ceiling(size.Height));
            return newSize;
        }
    }
}
