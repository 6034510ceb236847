namespace EvveTra.Studio.Features.UpgradeFirmware
{
    /// <summary>
    /// Represents a request to show a notification
    /// </summary>
    public class ShowIsolatedBootloadUnitsDeselectionNotificationMessage
    {
    }
}
