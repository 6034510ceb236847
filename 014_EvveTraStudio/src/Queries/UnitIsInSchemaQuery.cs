/*
 * Searches the unit nodes of every schema in the project for one equal to UnitNode. It uses
 * UnitNodeViewModel's Equals, and the result is false when there are no schemas.
 */
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class UnitIsInSchemaQuery : Query<bool>
    {
        public UnitNodeViewModel UnitNode { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var unitNodes = Project.Schemas.SelectMany(s => s.SchemaNodes.OfType<UnitNodeViewModel>());
            Result = unitNodes.Any(x => x.Equals(UnitNode));
        }

    }
}
