using System.Linq;
using EvveTra.Studio.Core.Commands;

namespace EvveTra.Studio.Features.ComponentToolbox.Handlers
{
    /// <summary>
    /// Valid when the component requires no master unit type, or when one of the project's
    /// master units is of a required type; without a project there is no master unit.
    /// </summary>
    public class CheckForComponentMissingRequiredMasterUnitCommandHandler(CheckForComponentMissingRequiredMasterUnitCommand command)
        : Command<CheckForComponentMissingRequiredMasterUnitResult>
    {
        private readonly CheckForComponentMissingRequiredMasterUnitCommand _command = command;

        public override void Execute()
        {
            var required = _command.Component.RequiredMasterUnitTypeIds;
            var masterTypeIds = _command.Project?.Units
                .Where(u => u.IsProjectMaster)
                .Select(u => u.UnitType.Id)
                .ToArray() ?? new byte[0];

            Result = new CheckForComponentMissingRequiredMasterUnitResult
            {
                IsValid = !required.Any() || required.Any(id => masterTypeIds.Contains(id))
            };
        }
    }
}
