/*
 * Information-level match warning that lists matched pairs whose serial number will be taken from
 * the system unit. Evaluate resets IsActive, filters the pairs, and builds Text only when at least
 * one pair qualifies.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
  public class DifferingSerialNumbersWarning : IMatchWarning /// don't show if ok
  {
    private MatchingUnitPairViewModel[] _differingSerialNumberPairs;
    private readonly IEnumerable<MatchingUnitPairViewModel> _matchedUnitPairs;

    public MatchWarningLevel Level => MatchWarningLevel.Information;

    public string Text { get; private set; }

    public bool IsActive { get; private set; }

    public DifferingSerialNumbersWarning(
      IEnumerable<MatchingUnitPairViewModel> matchedUnitPairs)
    {
      _matchedUnitPairs = matchedUnitPairs;
    }

    public void Evaluate()
    {
      IsActive = false;
      GetDifferingSerialNumberPairs();
      if (!_differingSerialNumberPairs.Any())
        return; // OK

      IsActive = true;
      Text = GetText();
    }

    private void GetDifferingSerialNumberPairs()
    {
      // A pair counts only when the serials differ and the project side either has serial 0 or
      // asks to be overwritten. For example, project 0 and system 1234 counts. Project 999 and
      // system 1234 without OverwriteSerialNumber does not count, and equal serials never count.
      _differingSerialNumberPairs =
        _matchedUnitPairs.Where(p =>
          p.SystemUnit.SerialNumber != p.ProjectUnit.SerialNumber &&
          (p.ProjectUnit.SerialNumber == 0 || p.ProjectUnit.OverwriteSerialNumber)).ToArray();
    }

    private string GetText()
    {
      // Entries read "DisplayText (project => system)", for example "Mixer (0 => 1234)", joined
      // with ", ".
      var differingUnitPairsText = string.Join(", ", _differingSerialNumberPairs.Select(pair =>
        $"{pair.ProjectUnit.DisplayText} ({pair.ProjectUnit.SerialNumber} => {pair.SystemUnit.SerialNumber})").ToArray());

      return string.Format(SendConfigurationWindowRes.OverwriteProjectUnitSerialNumbersInformationText, differingUnitPairsText);
    }
  }
}
