/*
 * Abstract base that pairs a schema item view model with a visual on a virtual canvas. The visual
 * is created lazily and cached. The shape follows the item's events: a Position change recomputes
 * Bounds and asks the canvas to rebuild visuals, and other property changes refresh the existing
 * visual. Bounds are the preferred bounds widened to at least MinSize. Subclasses supply the
 * visual and may override sizing, resizing and font lookup. Tombstoning stops property tracking,
 * and Tombstoned disposes the shape.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    using Math = System.Math;
    public abstract class SchemaShape : IVirtualChild, IDisposable
    {
        public Rect Bounds { get; private set; }
        public UIElement Visual { get; private set; }
        public UIElement ResizeAdornerElement { get; set; }

        public VirtualCanvas Parent { get; }
        public SchemaItemViewModel Item { get; }

        protected abstract UIElement InternalCreateVisual(VirtualCanvas parent);

        protected SchemaShape(SchemaItemViewModel item, VirtualCanvas parent)
        {
            Parent = parent;
            Item = item;

            // Subscribing here ties the shape to the item's lifetime; the tombstone events end
            // property tracking and dispose the shape.
            Item.Tombstoning += Item_Tombstoning;
            Item.Tombstoned += Item_Tombstoned;
            Item.PropertyChanged += Item_PropertyChanged;

            CalculateBounds();
        }

        private void Item_Tombstoning()
        {
            // Property changes are ignored from this point, so the bounds and visuals are no
            // longer updated while the item is being torn down.
            Item.PropertyChanged -= Item_PropertyChanged;
        }

        private void Item_Tombstoned()
        {
            Dispose();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (PropertyChangeAffectsBounds(propertyName))
            {
                // Bounds are recomputed first, so the canvas rebuild sees the new rectangle.
                CalculateBounds();
                Parent.RebuildVisuals();
            }
            else if (Visual != null)
            {
                UpdateVisual(propertyName);
            }
        }

        protected virtual bool PropertyChangeAffectsBounds(string propertyName)
        {
            return propertyName == "Position";
        }

        protected void UpdateVisual(string changedPropertyName = null)
        {
            // A visual that becomes selected takes focus, so its KeyDown handler receives key
            // presses and passes them to the schema.
            if (Visual != null && !string.IsNullOrEmpty(changedPropertyName) && changedPropertyName == "IsSelected" && Item.IsSelected){
                Visual.Focus();
            }

            InternalUpdateVisual();
        }

        protected virtual void InternalUpdateVisual()
        {
        }

        protected void CalculateBounds()
        {
            var preferredBounds = GetPreferredBounds();
            var minSize = MinSize;
            // Each side keeps the larger of preferred and minimum. With MinSize 10x6, a preferred
            // 4x3 becomes 10x6 and a preferred 12x3 becomes 12x6, while X and Y stay unchanged.
            Bounds = new Rect(preferredBounds.X, preferredBounds.Y, Math.Max(preferredBounds.Width, minSize.Width), Math.Max(preferredBounds.Height, minSize.Height));
        }

        protected virtual Size MinSize => new Size(0, 0);

        protected virtual Rect GetPreferredBounds()
        {
            // By default the shape sits at the item's coordinates with exactly the minimum size.
            return new Rect(Item.X, Item.Y, MinSize.Width, MinSize.Height);
        }

        public UIElement CreateVisual(VirtualCanvas parent)
        {
            // Repeated calls return the cached visual, so Focusable and the KeyDown handler are
            // set only on first creation.
            if (Visual != null)
            {
                return Visual;
            }

            Visual = InternalCreateVisual(parent);
            Visual.Focusable = true;
            Visual.KeyDown += visual_KeyDown;

            return Visual;
        }

        public void Resized(Size size, Vector deltaChangedPosition)
        {
            // The subclass applies the new size first; bounds are then recomputed and the canvas
            // rebuilt, the same sequence a Position change triggers.
            Resize(size, deltaChangedPosition);
            CalculateBounds();
            Parent.RebuildVisuals();
        }

        protected virtual void Resize(Size size, Vector deltaChangedPosition)
        {
        }

        private void visual_KeyDown(object sender, KeyEventArgs e)
        {
            Item.Schema.HandleKeyDown(e);
        }

        public void DisposeVisual()
        {
            // Clearing the reference makes the next CreateVisual call build a fresh visual.
            Visual = null;

            InternalDisposeVisual();
        }

        public virtual void PrepareVisualForPrint()
        {
        }

        protected virtual void InternalDisposeVisual()
        {
        }

        protected Size MeasureText(string label)
        {
            var typeface = new Typeface(GetFontFamily(), GetFontStyle(), GetFontWeight(), GetFontStretch());
            var fontSize = GetFontSize();
            // Before a visual exists there is no DPI to read, so text is measured at 1.0 pixels
            // per DIP.
            var pixelPerDip = 1.0;

            if (Visual != null)
            {
                pixelPerDip = VisualTreeHelper.GetDpi(Visual).PixelsPerDip;
            }
           
            var formattedText = new FormattedText(label, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, pixelPerDip);
            return new Size(formattedText.Width, formattedText.Height);
        }

        protected virtual double GetFontSize()
        {
            // Font values are read from the parent canvas's TextBlock properties, so text
            // measurement follows the canvas's font settings.
            return (double)Parent.GetValue(TextBlock.FontSizeProperty);
        }

        protected virtual FontFamily GetFontFamily()
        {
            return (FontFamily)Parent.GetValue(TextBlock.FontFamilyProperty);
        }

        protected virtual FontWeight GetFontWeight()
        {
            return (FontWeight)Parent.GetValue(TextBlock.FontWeightProperty);
        }

        protected virtual FontStyle GetFontStyle()
        {
            return (FontStyle)Parent.GetValue(TextBlock.FontStyleProperty);
        }

        protected virtual FontStretch GetFontStretch()
        {
            return (FontStretch)Parent.GetValue(TextBlock.FontStretchProperty);
        }


        #region IDisposable Members

        public void Dispose()
        {
            // Removes the property and Tombstoned handlers.
            Item.PropertyChanged -= Item_PropertyChanged;
            Item.Tombstoned -= Item_Tombstoned;
        }

        #endregion
    }
}
