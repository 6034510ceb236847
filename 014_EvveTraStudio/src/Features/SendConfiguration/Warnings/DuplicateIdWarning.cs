/*
 * Error-level match warning that detects unit Id clashes in two ways, either of which activates
 * it. The first is system units in the collection's Units that share an Id. The second is matched
 * pairs whose project unit Id equals the Id of any unit in that same system collection. Both
 * findings are appended to one string, which is formatted into the error text only when active.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
  public class DuplicateIdWarning : IMatchWarning /// don't show if ok
  {
    private readonly IEnumerable<MatchingUnitPairViewModel> _matchedUnitPairs;
    public readonly MatchUnitsUnitCollectionViewModel _systemUnitCollection;

    public MatchWarningLevel Level => MatchWarningLevel.Error;

    public string Text { get; private set; }

    public bool IsActive { get; private set; }

    public DuplicateIdWarning(
      IEnumerable<MatchingUnitPairViewModel> matchedUnitPairs,
      MatchUnitsUnitCollectionViewModel systemUnits)
    {
      _matchedUnitPairs = matchedUnitPairs;
      _systemUnitCollection = systemUnits;
    }

    public void Evaluate()
    {
      IsActive = false;

      var unMatched = _systemUnitCollection.Units;
      var text = "";

      // Groups by Id and keeps groups of two or more. For example, units A and B both with Id 7
      // form one group, listed as "A (7, serialA), B (7, serialB)".
      var duplicates = unMatched
        .GroupBy(u => u.Unit.Id)
        .Where(g => g.Count() > 1);

      if (duplicates.Any())
      {
        IsActive = true;

        foreach (var duplicate in duplicates)
        {
          text += string.Join(", ", duplicate.Select(systemUnit =>
            $"{systemUnit.Unit.Name} ({systemUnit.Unit.Id}, {systemUnit.Unit.Serial})").ToArray());
        }
      }

      // A pair is caught here when the Id the project assigns is already held by a unit in the
      // system collection's Units.
      var matchedAndSwitched = _matchedUnitPairs.Where(p => unMatched.Any(nm => nm.Unit.Id == p.ProjectUnit.Unit.Id));
      if (matchedAndSwitched.Any())
      {
        IsActive = true;

        text += string.Join(", ", matchedAndSwitched.Select(pair =>
          $"{pair.SystemUnit.Name} ({pair.SystemUnit.Unit.Id} -> {pair.ProjectUnit.Unit.Id})").ToArray());
      }

      // Text is only reassigned when active, so after an inactive run it can still hold an earlier
      // message.
      if (IsActive)
        Text = string.Format(SendConfigurationWindowRes.DuplicateIdError, text);
    }
  }
}
