/*
 * Component node for one side of a channel; the base node gets the input or output channel's
 * component of the channel's group, depending on the direction.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class ChannelNode : ComponentNode, ICloneable
    {
        public Channel Channel { get; set; }
        public ChannelDirection Direction { get; set; }

        public ChannelNode(Channel channel, ChannelDirection direction)
            : base(direction == ChannelDirection.Input ? channel.UnitChannelGroup.ChannelGroup.InChannel.Component : channel.UnitChannelGroup.ChannelGroup.OutChannel.Component)
        {
            Channel = channel;
            Direction = direction;
        }

        /// <summary>
        /// Hides the base Clone and delegates to it.
        /// </summary>
        public new object Clone()
        {
            return base.Clone();
        }
    }
}
