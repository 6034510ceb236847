namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Where a bundle listed in the firmware installer stands: published and not installed,
    /// being installed, installed, being removed, or an unpublished bundle that exists only here.
    /// </summary>
    public enum InstallFirmwareStatus
    {
        UnInstalled,
        Installing,
        Installed,
        Uninstalling,
        OnlyLocal
    }
}
