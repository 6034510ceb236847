/*
 * Warning-level match warning, using fixed resource text, that is active when units remain in the
 * collections under a rule chosen by the stand-alone master flags. The project flag is checked
 * first, so when both flags are true the system collection is ignored.
 */
using System.Linq;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
  public class UnitsNotMatchedWarning : IMatchWarning
  {
    private readonly MatchUnitsUnitCollectionViewModel _projectUnitCollection;
    private readonly MatchUnitsUnitCollectionViewModel _systemUnitCollection;
    private readonly bool _isStandAloneMasterProject;
    private readonly bool _isStandAloneMasterOnSystem;

    public MatchWarningLevel Level => MatchWarningLevel.Warning;
    public string Text => SendConfigurationWindowRes.UnitsNotMatchedWarningText;

    public bool IsActive { get; private set; }

    public UnitsNotMatchedWarning(MatchUnitsUnitCollectionViewModel projectUnitCollection, MatchUnitsUnitCollectionViewModel systemUnitCollection, bool isStandAloneMasterProject, bool isStandAloneMasterOnSystem)
    {
      _projectUnitCollection = projectUnitCollection;
      _systemUnitCollection = systemUnitCollection;
      _isStandAloneMasterProject = isStandAloneMasterProject;
      _isStandAloneMasterOnSystem = isStandAloneMasterOnSystem;
    }

    public void Evaluate()
    {
      // With a stand-alone master project, only project units count, and any system units are not
      // considered.
      if (_isStandAloneMasterProject)
      {
        IsActive = _projectUnitCollection.Units.Any();
        return;
      }

      if (_isStandAloneMasterOnSystem)
      {
        // With a stand-alone master on the system, system units that are themselves the system
        // stand-alone master are ignored. For example, a system collection holding only that unit,
        // with no project units, leaves the warning inactive.
        IsActive = _projectUnitCollection.Units.Any() || _systemUnitCollection.Units.Any(su => !su.Unit.IsSystemStandAloneMaster);
        return;
      }

      // Without either flag, any unit in either collection activates the warning.
      IsActive = _projectUnitCollection.Units.Any() || _systemUnitCollection.Units.Any();
    }
  }
}
