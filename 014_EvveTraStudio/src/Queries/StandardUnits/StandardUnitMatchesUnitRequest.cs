/*
 * Inputs for the match: the standard unit and the unit compared against it.
 */
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries.StandardUnits
{
    public class StandardUnitMatchesUnitRequest
    {
        public StandardUnitViewModel StandardUnit { get; set; }
        public UnitViewModel Unit { get; set; }
    }
}
