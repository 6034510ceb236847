/*
 * Re-matches every unit of a project against the standard units of the project's current firmware.
 * Each unit's match is delegated to MatchUnitToStandardUnitCommand. Units whose stored
 * standard-unit reference no longer exists in that firmware are collected into the result, with
 * their model name before and after.
 */
using EvveTra.Studio.Commands.StandardUnits;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using System.Collections.Generic;

namespace EvveTra.Studio.Commands.Projects
{
    public class MatchProjectUnitsToStandardUnitsCommand : Command<MatchProjectUnitsToStandardUnitsCommandResult>
    {
        public MatchProjectUnitsToStandardUnitsRequest Request { get; set; }

        public override void Execute()
        {
            Result = new MatchProjectUnitsToStandardUnitsCommandResult();

            foreach (var unit in Request.Project.Units)
            {
                // The stored reference is rewritten only for units without a variant number. A
                // unit with variant number 3 keeps it, unless variant 3 is missing from the
                // firmware; in that case the sub-command rewrites it anyway and flags the miss.
                var result = MatchUnitToStandardUnit(unit, updateStandardUnitReference: unit.StandardUnitVariantNumber == null);
                // Refresh runs before unit.ModelName is read below, so NewModelName is taken after
                // the match changed the model.
                unit.Refresh();

                if (result.ReferencedStandardUnitNotFound)
                {
                    // OldModelName comes from the sub-command, which read it before changing
                    // anything.
                    Result.ReplacedUnitModels.Add(new MatchProjectUnitsToStandardUnitsCommandResult.ReplacedModelInfo
                    {
                        UnitName = unit.Name,
                        UnitId = unit.Id,
                        OldModelName = result.OldModelName,
                        NewModelName = unit.ModelName
                    });
                }
            }
        }

        MatchUnitToStandardUnitCommandResult MatchUnitToStandardUnit(UnitViewModel unit, bool updateStandardUnitReference)
        {
            return ExecuteCommand(new MatchUnitToStandardUnitCommand
            {
                Request = new MatchUnitToStandardUnitRequest
                {
                    Unit = unit,
                    Firmware = Request.Project.CurrentFirmware,
                    UpdateStandardUnitReference = updateStandardUnitReference
                }
            });
        }
    }

    public class MatchProjectUnitsToStandardUnitsRequest
    {
        public ProjectViewModel Project { get; set; }
    }

    public class MatchProjectUnitsToStandardUnitsCommandResult
    {
        public List<ReplacedModelInfo> ReplacedUnitModels { get; set; }

        /// <summary>
        /// The list is created here, so ReplacedUnitModels is empty, not null, when no unit is
        /// reported.
        /// </summary>
        public MatchProjectUnitsToStandardUnitsCommandResult()
        {
            ReplacedUnitModels = new List<ReplacedModelInfo>();
        }

        public class ReplacedModelInfo
        {
            public string UnitName { get; set; }
            public byte UnitId { get; set; }
            public string OldModelName { get; set; }
            public string NewModelName { get; set; }
        }
    }
}
