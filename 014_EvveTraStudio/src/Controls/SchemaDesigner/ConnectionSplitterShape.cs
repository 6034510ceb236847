/*
 * Draws a connection splitter node as a small body with an arrow image background and one entry on
 * each side. The constructor decides once, from the positions of the attached connections, whether
 * flow runs left to right. That choice places the input and output entries and picks the arrow
 * image and tooltip. When flow is reversed, the entries swap sides and the entry visuals are
 * created with swapped signal types.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    internal class ConnectionSplitterShape : NodeShape
    {
        private readonly EntryViewModel _inputEntry;
        private readonly EntryViewModel _outputEntry;
        /// <summary>
        /// Set only in the constructor. Later moves of the connections do not change it for this
        /// shape.
        /// </summary>
        private readonly bool _isleftToRightDirection;

        protected override Size MinSize { get { return new Size(2, 2); } }

        public ConnectionSplitterShape(ConnectionSplitterNodeViewModel node, VirtualCanvas parent) : base(node, parent)
        {
            _isleftToRightDirection = IsleftToRightDirection(node);
            if (_isleftToRightDirection)
            {
                // Entries sit two units outside the body at height 1. The input is on the left for
                // left-to-right flow.
                node.InputEntry.RelativePosition = new Point(-2, 1);
                node.OutputEntry.RelativePosition = new Point(Bounds.Width + 2, 1);
            }
            else
            {
                node.OutputEntry.RelativePosition = new Point(-2, 1);
                node.InputEntry.RelativePosition = new Point(Bounds.Width + 2, 1);
            }
            _inputEntry = node.InputEntry;
            _outputEntry = node.OutputEntry;
        }

        /// <summary>
        /// Expects exactly one input signal and one output signal, because Single throws otherwise.
        /// Returns true when there is no incoming connection or it has no start point.
        /// </summary>
        public bool IsleftToRightDirection(ConnectionSplitterNodeViewModel node)
        {
            ConnectionViewModel? connectionInput = null;
            ConnectionViewModel? connectionOutput = null;

            if (node.InputSignals.Single().Connections.Any())
                connectionInput = node.InputSignals.Single().Connections.First();

            if (node.OutputSignals.Single().Connections.Any())
                connectionOutput = node.OutputSignals.Single().Connections.First();

            if (connectionInput is not null)
                if (connectionInput.StartPoint is not null)
                {
                    // The incoming x is the start point, or the last breakpoint if there is one.
                    // The outgoing x is the end point, or the first breakpoint. For example,
                    // incoming at 10 and outgoing at 4 gives false, so the entries swap sides.
                    var inputPointPosition = connectionInput.StartPoint.Value.X;
                    if (connectionInput.Breakpoints.Any())
                        inputPointPosition = connectionInput.Breakpoints.LastOrDefault().X;

                    var outputPointPosition = connectionOutput?.EndPoint?.X;
                    if (connectionOutput is not null && connectionOutput.Breakpoints.Any())
                        outputPointPosition = connectionOutput.Breakpoints.FirstOrDefault()?.X;


                    if (outputPointPosition.HasValue && inputPointPosition > outputPointPosition)
                    {
                        return false;
                    }

                    // Equal x values count as reversed only when the incoming connection starts at
                    // an input-type signal.
                    if (connectionInput.StartSignal.Type == SignalType.Input && inputPointPosition == outputPointPosition)
                    {
                        return false;
                    }
                }

            return true;
        }

        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            var container = new Canvas();
            container.SetValue(UIElement.ClipToBoundsProperty, false);
            if (_isleftToRightDirection)
            {
                container.Children.Add(new EntryVisual(this, parent, null, _inputEntry, SignalType.Input, null));
                container.Children.Add(new EntryVisual(this, parent, null, _outputEntry, SignalType.Output, null));
            }
            else
            {
                container.Children.Add(new EntryVisual(this, parent, null, _inputEntry, SignalType.Output, null));
                container.Children.Add(new EntryVisual(this, parent, null, _outputEntry, SignalType.Input, null));
            }

            var body = base.InternalCreateVisual(parent);
            // The font size is 1.75 times the parent's, set after the base body has been built.
            TextElement.FontSize = (double)parent.GetValue(TextBlock.FontSizeProperty) * 1.75;
            TextElement.FontFamily = new FontFamily("Arial");

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            // The arrow image comes from application resources and fills the text element
            // background uniformly.
            if (_isleftToRightDirection)
                img.UriSource = new Uri("pack://application:,,,/Images/arrow_forward.png");
            else
                img.UriSource = new Uri("pack://application:,,,/Images/arrow_back.png");
            img.EndInit();
            var brush = new ImageBrush { ImageSource = img, Stretch = Stretch.Uniform };
            TextElement.Background = brush;   

            Canvas.SetLeft(body, 0);
            Canvas.SetTop(body, 0);
            container.Children.Add(body);

            return container;
        }

        /// <summary>
        /// Three spaces give body text with no visible characters over the arrow image.
        /// </summary>
        protected override string GetNodeText() { return "   "; }
        protected override string GetTooltipText()
        {
            // The tooltip is the single character with code 8594 for left-to-right flow and 8592
            // otherwise.
            return Convert.ToChar(_isleftToRightDirection ? 8594 : 8592).ToString();
        }
    }
}
