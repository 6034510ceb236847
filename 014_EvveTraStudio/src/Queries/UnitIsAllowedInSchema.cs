/*
 * Reports whether the unit node's unit type may appear in a schema by inverting its
 * IsNotAllowedInSchema flag.
 */
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class UnitIsAllowedInSchema : Query<bool>
    {
        public UnitNodeViewModel UnitNode { get; set; }

        public override void Execute()
        {
            Result = !UnitNode.Unit.UnitType.IsNotAllowedInSchema;
        }
    }
}
