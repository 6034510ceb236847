/*
 * Draws a channel node as a component shape with a green border for output channels and red
 * otherwise.
 */
using System.Windows;
using System.Windows.Media;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    internal class ChannelShape : ComponentShape
    {
        public ChannelShape(ChannelNodeViewModel channel, VirtualCanvas parent) : base(channel, parent)
        {
            BorderBrush = channel.Direction == ChannelDirection.Output ? Brushes.Green : Brushes.Red;
        }
        /// <summary>
        /// Minimum size 14 by 6 replaces the component default.
        /// </summary>
        protected override Size MinSize
        {
            get { return new Size(14, 6); }
        }
    }
}
