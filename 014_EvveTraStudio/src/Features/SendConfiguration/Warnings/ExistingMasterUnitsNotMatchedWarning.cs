/*
 * Error-level match warning that fixed resource text reports, active whenever any unit in the
 * project collection's Units is flagged as project master.
 */
using System.Linq;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
  public class ExistingMasterUnitsNotMatchedWarning : IMatchWarning
  {
    private readonly MatchUnitsUnitCollectionViewModel _projectUnitCollection;

    public MatchWarningLevel Level => MatchWarningLevel.Error;
    public string Text => SendConfigurationWindowRes.ExistingMasterUnitsNotMatchedErrorMessageText;
    public bool IsActive { get; private set; }

    public ExistingMasterUnitsNotMatchedWarning(MatchUnitsUnitCollectionViewModel projectUnitCollection)
    {
      _projectUnitCollection = projectUnitCollection;
    }

    public void Evaluate()
    {
      IsActive = _projectUnitCollection.Units.Any(u => u.Unit.IsProjectMaster);
    }
  }
}
