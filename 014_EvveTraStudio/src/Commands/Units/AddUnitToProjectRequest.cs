/*
 * Carries the unit type or standard unit to build from, and the receiving project.
 */
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands.Units
{
    public class AddUnitToProjectRequest
    {
        public UnitTypeViewModel UnitType { get; set; }

        public StandardUnitViewModel StandardUnit { get; set; }

        public ProjectViewModel Project { get; set; }
    }
}
