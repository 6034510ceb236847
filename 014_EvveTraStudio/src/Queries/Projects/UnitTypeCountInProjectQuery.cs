/*
 * Counts the project's units whose unit type has the same Id as UnitType, matching by Id instead
 * of by object reference.
 */
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries.Projects
{
    public class UnitTypeCountInProjectQuery : Query<long>
    {
        public ProjectViewModel Project { get; set; }
        public UnitType UnitType { get; set; }

        public override void Execute()
        {
            Result = Project.Units.Where(u => u.UnitType.Id == UnitType.Id).LongCount();
        }
    }
}
