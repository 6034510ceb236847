/*
 * Finds component nodes whose required master unit types are not met by the project's master
 * units, and returns them with a validity flag and the project's current firmware. The caller can
 * narrow the check to given components or override the set of master unit types. Otherwise every
 * component node on every schema is checked against the units marked as project master.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Features.SchemaHandling
{
    public class CheckForComponentsMissingRequiredMasterUnitCommand
    {
        public ComponentNodeViewModel[] ComponentNodes { get; set; } = null!;
        public ProjectViewModel Project { get; set; } = null!;
        public UnitType[] MasterUnitTypes { get; set; } = null!;
        public bool ForceNoMasterUnitTypes { get; set; }

        public CheckForComponentsMissingRequiredMasterUnitCommand(ProjectViewModel project,
            params ComponentNodeViewModel[] componentNodes)
        {
            Project = project;
            ComponentNodes = componentNodes;
        }
    }

    public class CheckForComponentsMissingRequiredMasterUnitCommandHandler(
        CheckForComponentsMissingRequiredMasterUnitCommand command) : Command<CheckForComponentsMissingRequiredMasterUnitResult>
    {
        private readonly CheckForComponentsMissingRequiredMasterUnitCommand _command = command;

        public override void Execute()
        {
            // ForceNoMasterUnitTypes takes precedence over MasterUnitTypes, and a null or empty
            // MasterUnitTypes falls back to the project's own master units.
            var projectMastersUnitType = _command.ForceNoMasterUnitTypes
                ? new UnitType[0]
                : _command.MasterUnitTypes is null || _command.MasterUnitTypes.Length == 0
                    ? _command.Project.Units.Where(u => u.IsProjectMaster).Select(u => u.UnitType.Model).ToArray()
                    : _command.MasterUnitTypes;

            // A null or empty ComponentNodes means every component node on every schema is
            // checked.
            var componentNodes = _command.ComponentNodes is not null && _command.ComponentNodes.Any()
                ? _command.ComponentNodes
                : _command.Project.Schemas.SelectMany(s => s.SchemaNodes.OfType<ComponentNodeViewModel>()).ToArray();

            // A node fails only if it lists required ids and none of them matches a master id.
            // Required {3, 7} with masters {7} passes, with masters {5} it fails, and a node with
            // no required ids always passes.
            var componentsWithoutRequiredMasterUnit = componentNodes.Where(n =>
                    n.Info.RequiredMasterUnitTypeIds.Any() &&
                    !n.Info.RequiredMasterUnitTypeIds.Any(id =>
                        projectMastersUnitType.Select(m => m.Id).Contains(id)))
                .ToArray();

            // IsValid is true exactly when no node failed.
            Result = new CheckForComponentsMissingRequiredMasterUnitResult(!componentsWithoutRequiredMasterUnit.Any(),
                componentsWithoutRequiredMasterUnit, _command.Project.CurrentFirmware.firmware);
        }
    }

    public class CheckForComponentsMissingRequiredMasterUnitResult
    {
        public bool IsValid { get; set; }
        public Firmware Firmware { get; set; } = null!;
        public ComponentNodeViewModel[] ComponentsWithoutRequiredMasterUnit { get; set; }

        public CheckForComponentsMissingRequiredMasterUnitResult(bool isValid,
            ComponentNodeViewModel[] componentsWithoutRequiredMasterUnit, Firmware? firmware = null)
        {
            IsValid = isValid;
            ComponentsWithoutRequiredMasterUnit = componentsWithoutRequiredMasterUnit;
            Firmware = firmware!;
        }
    }
}
