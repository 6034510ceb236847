/*
 * Collects the send-configuration match warnings for display. MatchWarningsQuery bundles the
 * matched pairs, both unit collections and the two stand-alone master flags. The handler's
 * constructor builds six warnings from those inputs, passing the same collection references to
 * several of them. Execute evaluates every warning and keeps only the active ones as view models.
 */
using System.Collections.Generic;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
  public class MatchWarningsQuery
  {
    public IEnumerable<MatchingUnitPairViewModel> MatchedUnitPairs { get; }

    public MatchUnitsUnitCollectionViewModel ProjectUnitCollection { get; set; }
    public MatchUnitsUnitCollectionViewModel SystemUnitCollection { get; set; }
    public bool IsStandAloneMasterProject { get; set; }
    public bool IsStandAloneMasterOnSystem { get; set; }

    public MatchWarningsQuery(
      IEnumerable<MatchingUnitPairViewModel> matchedUnitPairs,
      MatchUnitsUnitCollectionViewModel projectUnitCollection,
      MatchUnitsUnitCollectionViewModel systemUnitCollection, 
      bool isStandAloneMasterProject, 
      bool isStandAloneMasterOnSystem)
    {
      MatchedUnitPairs = matchedUnitPairs;
      ProjectUnitCollection = projectUnitCollection;
      SystemUnitCollection = systemUnitCollection;
      IsStandAloneMasterProject = isStandAloneMasterProject;
      IsStandAloneMasterOnSystem = isStandAloneMasterOnSystem;
    }
  }

  public class MatchWarningsQueryHandler : Query<MatchWarningViewModel[]>
  {
    private readonly List<IMatchWarning> _warnings;

    public MatchWarningsQueryHandler(MatchWarningsQuery query)
    {
      // List order is the display order of the resulting warnings; reordering it reorders what the
      // user sees.
      _warnings = new List<IMatchWarning>
      {
        new DifferingSerialNumbersWarning(query.MatchedUnitPairs),
        new ExistingMasterUnitsNotMatchedWarning(query.ProjectUnitCollection),
        new UnitsNotMatchedWarning(query.ProjectUnitCollection, query.SystemUnitCollection, query.IsStandAloneMasterProject, query.IsStandAloneMasterOnSystem),
        new DifferingEvveTraAddressesWarning(query.MatchedUnitPairs),
        new UnitMissingFromSchemaWarning(query.ProjectUnitCollection, query.IsStandAloneMasterProject),
        new DuplicateIdWarning(query.MatchedUnitPairs, query.SystemUnitCollection)
      };
    }

    public override void Execute()
    {
      var warningViewModels = new List<MatchWarningViewModel>();

      foreach (var warning in _warnings)
      {
        // Evaluate must come before reading IsActive and Text, because each warning sets them only
        // there. Each Execute call re-evaluates against the collections' current contents.
        warning.Evaluate();
        if (warning.IsActive)
          warningViewModels.Add(new MatchWarningViewModel(warning.Text, warning.Level));
      }

      // When no warning is active, the result is an empty array, not null.
      Result = warningViewModels.ToArray();
    }
  }
}
