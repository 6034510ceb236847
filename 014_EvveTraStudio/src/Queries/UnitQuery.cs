/*
 * Finds the project unit with the given Guid. The result is null when none matches, and the lookup
 * throws when several units share the Guid.
 */
using System;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class UnitQuery : Query<UnitViewModel>
    {
        public Guid Guid { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            Result = Project.Units.SingleOrDefault(x => x.Guid == Guid);
        }
    }
}
