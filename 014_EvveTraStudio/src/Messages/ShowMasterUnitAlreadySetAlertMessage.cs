using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells the user that the project already has this master unit.
/// </summary>
public class ShowMasterUnitAlreadySetAlertMessage
{
    public UnitViewModel CurrentMasterUnit { get; }

    public ShowMasterUnitAlreadySetAlertMessage(UnitViewModel currentMasterUnit)
    {
        CurrentMasterUnit = currentMasterUnit;
    }
}
