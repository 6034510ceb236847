/*
 * Identifies a channel group type by byte Id and Name, both settable only within the assembly.
 * WellKnownId holds the Id given to physical channel groups.
 */
using System;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class ChannelGroupType
    {
        public byte Id { get; internal set; }
        public string Name { get; internal set; }

        public static class WellKnownId
        {
            public static readonly byte PhysicalChannelGroup;
        }

    }
}
