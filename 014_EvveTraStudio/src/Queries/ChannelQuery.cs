using System;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    /// <summary>
    /// The project's channel with the given Guid and channel id; null when there is none.
    /// </summary>
    public class ChannelQuery : Query<ChannelViewModel>
    {
        public uint Id { get; set; }
        public Guid Guid { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            Result = Project.Units
                .SelectMany(u => u.ChannelGroups)
                .SelectMany(g => g.Channels)
                .FirstOrDefault(c => c.Guid == Guid && c.Id == Id);
        }
    }
}
