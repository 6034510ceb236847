namespace EvveTra.Switching.Services.Devices
{
    /// <summary>
    /// Selects which group of devices a scan reports.
    /// </summary>
    public enum DeviceCategoryFilter
    {
        EvvetraSwithing,
        EvveTraWdu,
        RMK6,
        EvvetraProgrammingInterfaces
    }
}
