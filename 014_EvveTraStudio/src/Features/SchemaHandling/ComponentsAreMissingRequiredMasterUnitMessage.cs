/*
 * Message that carries a missing-master-unit check result, so receivers get the failing
 * components, validity and firmware from one object.
 */
namespace EvveTra.Studio.Features.SchemaHandling
{
    public class ComponentsAreMissingRequiredMasterUnitMessage
    {
        public CheckForComponentsMissingRequiredMasterUnitResult CheckResult { get; }

        public ComponentsAreMissingRequiredMasterUnitMessage(CheckForComponentsMissingRequiredMasterUnitResult checkResult)
        {
            CheckResult = checkResult;
        }
    }
}
