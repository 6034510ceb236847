/*
 * A serializable channel group: its type and the channels it contains.
 */
using System;
using System.Collections.Generic;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class ChannelGroup
    {
        public ChannelGroupType Type { get; set; }
        public IEnumerable<Channel> Channels { get;  set; }
    }
}
