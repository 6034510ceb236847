using EvveTra.Studio.Model;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells the user that no unit can be added while this unit is the stand-alone master.
/// </summary>
public class ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage
{
    public Unit MasterUnit { get; }

    public ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage(Unit masterUnit)
    {
        MasterUnit = masterUnit;
    }
}
