using System;
using System.Collections.Generic;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    /// <summary>
    /// A channel's in or out node, with what is needed to find the channel again (ChannelGuid,
    /// ChannelId) or to offer another of the same unit type and channel group, and the settings
    /// that the channel had.
    /// </summary>
    public class ChannelNode : ComponentNode
    {
        public string UnitName { get; set; }
        public byte UnitTypeId { get; set; }
        public Guid ChannelGroupId { get; set; }
        public string ChannelGroupName { get; set; }
        public Guid ChannelGuid { get; set; }
        public uint ChannelId { get; set; }
        public string ChannelName { get; set; }
        public ChannelDirection Direction { get; set; }
        public List<HardwareSupport> NeededHardwareSupport { get; set; } = new List<HardwareSupport>();
        public MainChannelSetting InMainChannelSetting { get; set; }
        public ChannelSetting InChannelSetting { get; set; }
        public MainChannelSetting OutMainChannelSetting { get; set; }
        public ChannelSetting OutChannelSetting { get; set; }

        public class MainChannelSetting
        {
            public uint Id { get; set; }
            public string Name { get; set; }
        }

        public class ChannelSetting
        {
            public uint Id { get; set; }
            public string Name { get; set; }
        }

        public class HardwareSupport
        {
            public uint Id { get; set; }
            public string Name { get; set; }
        }
    }
}
