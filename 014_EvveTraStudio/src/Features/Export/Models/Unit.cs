/*
 * A serializable exported unit: its Id, name, type and channel groups, where the channel groups
 * may stay null.
 */
using System.Collections.Generic;
using System;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class Unit
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public UnitType Type { get; set; }

        public IEnumerable<ChannelGroup> ChannelGroups { get; set; }
    }
}
