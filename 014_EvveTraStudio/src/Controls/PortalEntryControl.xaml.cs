/*
 * Shows one signal entry of a component and reports to the entry view model where its line ends,
 * in the coordinates of the component template. The position is recomputed on load and on each
 * layout update of the line. The measured size is rounded up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvveTra.Studio.ViewModels;
using Size = System.Windows.Size;

namespace EvveTra.Studio.Controls
{
    using Math = System.Math;
    /// <summary>
    /// Interaction logic for PortalEntryControl.xaml
    /// </summary>
    public partial class PortalEntryControl : UserControl
    {
        /// <summary>
        /// The element that positions are reported relative to; it is typed as object, but a
        /// position is only produced when it is a Visual that contains this control.
        /// </summary>
        public static readonly DependencyProperty ComponentTemplateProperty =
            DependencyProperty.Register("ComponentTemplate", typeof(object), typeof(PortalEntryControl));

        public PortalEntryControl()
        {
            Loaded += EntryControl_Loaded;

            DataContextChanged += PortalEntryControl_DataContextChanged;
            InitializeComponent();
        }

        private void PortalEntryControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is EntryViewModel viewModel)
            {
                ViewModel = viewModel;
            }
        }

        private void EntryControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateRelativePosition();
        }

        public EntryViewModel ViewModel { get; private set; }

        public object ComponentTemplate
        {
            get { return GetValue(ComponentTemplateProperty); }
            set { SetValue(ComponentTemplateProperty, value); }
        }

        private void EntryLineLayoutUpdated(object sender, EventArgs e)
        {
            UpdateRelativePosition();
        }

        private void UpdateRelativePosition()
        {
            if (ComponentTemplate != null)
            {
                // Inputs take the line's left end and outputs its right end. The y value sits half
                // a stroke above 1, so a thickness of 2 gives y = 0.
                double x = ViewModel.Type == Model.SignalType.Input ? 0 : EntryLine.ActualWidth;
                double y = 1 - EntryLine.StrokeThickness / 2;
                Visual thisAsVisual = this;
                var templateAsVisual = ComponentTemplate as Visual;
                // TransformToAncestor throws when the target is not an ancestor, so the stored
                // position stays unchanged while the control is outside the template.
                if (templateAsVisual.IsAncestorOf(thisAsVisual))
                {
                    var point = EntryLine.TransformToAncestor(ComponentTemplate as Visual).Transform(new Point(x, y));

                    ViewModel.RelativePosition = point;
                }                    
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var measuredSize = base.MeasureOverride(constraint);
            // Rounds the size up, e.g. 10.2 × 5.5 becomes 11 × 6, so the control never gets less
            // than it measured.
            var newSize = new Size(Math.Ceiling(measuredSize.Width), Math.Ceiling(measuredSize.Height));
            return newSize;
        }
    }
}
