/*
 * Message that pairs a project master unit view model with a missing-master-unit check result;
 * both are set through the constructor and can be reassigned later.
 */
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SchemaHandling
{
    public class ProjectMasterUnitIsRequiredByComponentsInSchemaMessage
    {
        public UnitViewModel ProjectMasterUnit { get; set; } = null!;
        public CheckForComponentsMissingRequiredMasterUnitResult CheckResult { get; set; } = null!;

        public ProjectMasterUnitIsRequiredByComponentsInSchemaMessage(UnitViewModel projectMasterUnit,
            CheckForComponentsMissingRequiredMasterUnitResult checkResult)
        {
            ProjectMasterUnit = projectMasterUnit;
            CheckResult = checkResult;
        }
    }
}
