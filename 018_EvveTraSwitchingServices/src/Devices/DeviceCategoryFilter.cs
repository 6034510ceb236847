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
        EvvetraProgrammingInterfaces,

        // The Studio's names for these categories: the switching units, and the display units
        // (product 200) beside them.
        Units = EvvetraSwithing,
        Switch = EvvetraSwithing,
        Device = EvvetraSwithing,
        PowerDistribution = EvvetraSwithing,
        SmartBreaker = EvvetraSwithing,
        SmartStream = EvvetraSwithing,
        Console = EvveTraWdu,
        Sensor = EvveTraWdu
    }
}
