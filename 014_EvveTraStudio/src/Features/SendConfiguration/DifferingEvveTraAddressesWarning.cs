/*
 * Information-level match warning that lists matched unit pairs whose system unit Id differs from
 * the project unit Id. Evaluate resets IsActive, recomputes the differing pairs from the live
 * sequence on each call, and builds Text only when at least one pair differs.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Features.SendConfiguration.Warnings;

namespace EvveTra.Studio.Features.SendConfiguration
{
  public class DifferingEvveTraAddressesWarning : IMatchWarning /// don't show if ok
  {
    private readonly IEnumerable<MatchingUnitPairViewModel> _matchedUnitPairs;
    private MatchingUnitPairViewModel[] _differingAddressPairs;

    public MatchWarningLevel Level => MatchWarningLevel.Information;

    public string Text { get; private set; }

    public bool IsActive { get; private set; }

    public DifferingEvveTraAddressesWarning(IEnumerable<MatchingUnitPairViewModel> matchedUnitPairs)
    {
      _matchedUnitPairs = matchedUnitPairs;
    }

    public void Evaluate()
    {
      // Text is not cleared here, so a value from an earlier run can remain and is only meaningful
      // while IsActive is true.
      IsActive = false;

      GetDifferingAddressPairs();
      if (!_differingAddressPairs.Any())
        return;

      IsActive = true;
      Text = GetText();
    }

    private void GetDifferingAddressPairs()
    {
      _differingAddressPairs = _matchedUnitPairs.Where(p => p.SystemUnit.Unit.Id != p.ProjectUnit.Unit.Id).ToArray();
    }

    private string GetText()
    {
      // For example, a system unit named Amp with Id 3 matched to a project unit with Id 5 becomes
      // "Amp (3 -> 5)", and several pairs are joined with ", ".
      var differingAddressPairsText = string.Join(", ", _differingAddressPairs.Select(pair =>
        $"{pair.SystemUnit.Name} ({pair.SystemUnit.Unit.Id} -> {pair.ProjectUnit.Unit.Id})").ToArray());
      
      return string.Format(SendConfigurationWindowRes.OverwriteSystemUnitIDsInformationText, differingAddressPairsText);
    }
  }
}
