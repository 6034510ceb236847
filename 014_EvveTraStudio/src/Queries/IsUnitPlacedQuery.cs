/*
 * Looks up a unit by Guid through UnitQuery and reports its node's IsPlacedInSchema flag. When no
 * unit is found, Result is not set.
 */
using System;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class IsUnitPlacedQuery :Query<bool>
    {
        public Guid UnitGuid { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var channel = GetUnitFromProject(UnitGuid);
            if (channel == null)
            {
                return;
            }
            Result = channel.UnitNode.IsPlacedInSchema;
        }

        private UnitViewModel GetUnitFromProject(Guid channelGuid)
        {
            return ExecuteQuery<UnitViewModel>(new UnitQuery()
            {
                Guid = channelGuid,
                Project = Project
            });
        }
    }
}
