/*
 * Carries the unit to change, the standard unit to apply and a flag for skipping the hidden-signal
 * check, with no logic of its own.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class ChangeStandardUnitCommand
    {
        public UnitViewModel Unit { get; set; } = null!;
        public StandardUnit StandardUnit { get; set; } = null!;
        public bool SkipHiddenSignalCheck { get; set; }
    }
}
