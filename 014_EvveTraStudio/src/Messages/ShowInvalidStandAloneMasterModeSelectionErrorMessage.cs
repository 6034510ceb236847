using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells the user that this unit cannot be made the project's stand-alone master.
/// </summary>
public class ShowInvalidStandAloneMasterModeSelectionErrorMessage
{
    public UnitViewModel CurrentUnit { get; }

    public ShowInvalidStandAloneMasterModeSelectionErrorMessage(UnitViewModel currentUnit)
    {
        CurrentUnit = currentUnit;
    }
}
