/*
 * A canvas that sizes itself to its furthest child offsets plus the size of the largest child
 * seen. It only grows until CropCanvas resets it. Normally a change in child count measures just
 * the last child. While OpeningProject is set, every child is measured and the largest size
 * recomputed. The flag is then cleared with an InfoWindowNoVmRequested(true) notification.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    public class DesignerCanvas : Canvas
    {
        public bool OpeningProject { get; set; }

        /// <summary>
        /// Never shrinks during measuring; only CropCanvas sets it back to zero.
        /// </summary>
        Size canvasSize;
        Size biggestElementSize;
        /// <summary>
        /// Holds the child count at the last measure and is used to detect added or removed
        /// children.
        /// </summary>
        int noOfChildren;

        protected override Size MeasureOverride(Size constraint)
        {
            if (Children.Count == 0)
            {
                noOfChildren = 0;
            }

            if (Children.Count > 0)
            {
                // GetLeft and GetTop give NaN for children without an offset. The growth step
                // below is skipped when either maximum is NaN.
                var maxChildGetLeft = Children.OfType<UIElement>().Max(childList => GetLeft(childList));
                var maxChildGetTop = Children.OfType<UIElement>().Max(childList => GetTop(childList));
                if (Children.Count != noOfChildren && !OpeningProject)
                {
                    noOfChildren = Children.Count;
                    UIElement child = Children.OfType<UIElement>().LastOrDefault();
                    if (child != null)
                    {
                        child.Measure(constraint);
                        if (child.DesiredSize.Width > biggestElementSize.Width)
                        {
                            biggestElementSize.Width = child.DesiredSize.Width;
                        }
                        if (child.DesiredSize.Height > biggestElementSize.Height)
                        {
                            biggestElementSize.Height = child.DesiredSize.Height;
                        }
                    }
                }
                else if (OpeningProject)
                {
                    foreach (UIElement child in Children)
                    {
                        child.Measure(constraint);
                    }

                    biggestElementSize.Width = Children.OfType<UIElement>().Max(childList => childList.DesiredSize.Width);
                    biggestElementSize.Height = Children.OfType<UIElement>().Max(childList => childList.DesiredSize.Height);
                    FinishProjectOpening();
                }

                if (!double.IsNaN(maxChildGetTop) && !double.IsNaN(maxChildGetLeft))
                {
                    // Margins are 1 vertically and 3 horizontally. A maximum top of 10 with a
                    // biggest height of 5 needs a height of 16.
                    if (maxChildGetTop + biggestElementSize.Height + 1 > canvasSize.Height)
                    {
                        canvasSize.Height = maxChildGetTop + biggestElementSize.Height + 1;
                    }

                    if (maxChildGetLeft + biggestElementSize.Width + 3 > canvasSize.Width)
                    {
                        canvasSize.Width = maxChildGetLeft + biggestElementSize.Width + 3;
                    }
                }
            }
            else
            {
                // An empty canvas also ends project opening, so the notification still fires for
                // an empty project.
                FinishProjectOpening();
            }

            return canvasSize;
        }

        private void FinishProjectOpening()
        {
            if (OpeningProject)
            {
                InfoWindowNoVmRequested?.Invoke(true);
            }

            OpeningProject = false;
        }

        public void CropCanvas()
        {
            canvasSize = new Size(0, 0);
            // Forces a new measure, which rebuilds the size from the current children.
            InvalidateMeasure();            
        }

        public event Action<bool> InfoWindowNoVmRequested;
    }
}
