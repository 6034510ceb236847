/*
 * Looks up a channel by id, Guid and project through ChannelQuery and reports whether it has a
 * placed direction. When no channel is found, Result is not set.
 */
using System;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class IsChannelPlacedQuery : Query<bool>
    {
        public uint ChannelId { get; set; }
        public Guid ChannelGuid { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var channel = GetChannelFromProject(ChannelGuid, ChannelId);
            if(channel==null)
            {
                return;
            }
            // A channel counts as placed exactly when PlacedDirection is non-null.
            Result = channel.PlacedDirection != null;
        }

        private ChannelViewModel GetChannelFromProject(Guid channelGuid, uint channelId)
        {
            return ExecuteQuery<ChannelViewModel>(new ChannelQuery
            {
                Id = channelId,
                Guid = channelGuid,
                Project = Project
            });
        }
    }
}
