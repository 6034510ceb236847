namespace EvveTra.Studio.Features.UpgradeFirmware
{
    /// <summary>
    /// Represent a request to show a notification
    /// </summary>
    public class ShowIsolatedBootloadUnitSelectionNotificationMessage
    {
    }
}
