/*
 * Carries the single yes/no outcome of the standard unit match.
 */
namespace EvveTra.Studio.Queries.StandardUnits
{
    public class StandardUnitMatchesUnitQueryResult
    {
        public bool StandardUnitMatchesUnit { get; set; }
    }
}
