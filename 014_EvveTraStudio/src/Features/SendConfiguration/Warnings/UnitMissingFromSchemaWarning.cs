/*
 * Error-level match warning for a project master unit whose node is not placed in the schema and
 * whose unit type asks for this warning. Only the first such unit in UnitsAll is reported. Text is
 * built on each read from its display name plus a lowercased "master" or "stand-alone master"
 * label, chosen by the project flag.
 */
using System.Linq;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
  public class UnitMissingFromSchemaWarning : IMatchWarning
  {
    private readonly MatchUnitsUnitCollectionViewModel _queryProjectUnitCollection;

    public MatchWarningLevel Level => MatchWarningLevel.Error;

    public string Text => string.Format(SendConfigurationWindowRes.UnitNotInSchema, Name, _isStandAloneMasterProject ? CommonRes.StandAloneMaster.ToLower() : CommonRes.Master.ToLower());
    private string Name { get; set; }

    public bool IsActive { get; private set; }

    private bool _isStandAloneMasterProject { get; set; }

    public UnitMissingFromSchemaWarning(MatchUnitsUnitCollectionViewModel queryProjectUnitCollection, bool isStandAloneMasterProject)
    {
      _queryProjectUnitCollection = queryProjectUnitCollection;
      _isStandAloneMasterProject = isStandAloneMasterProject;
    }

    public void Evaluate()
    {
      // Searches UnitsAll rather than Units, so it does not depend on whether the unit has been
      // matched.
      var unit = _queryProjectUnitCollection.UnitsAll.FirstOrDefault(u =>
        u.Unit.IsProjectMaster && !u.Unit.UnitNode.IsPlacedInSchema && u.Unit.UnitType.WarnIfNotInSchema);

      // Name falls back to an empty string when nothing qualifies, so Text can still be formatted
      // while the warning is inactive.
      Name = unit == null ? "" : unit.DisplayText;
      IsActive = unit != null;
    }
  }
}
