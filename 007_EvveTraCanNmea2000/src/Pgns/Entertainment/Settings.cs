/*
 * Int-backed settings actions: save current as default, load user or manufacturer defaults, or
 * data not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum Settings : int
    {
        SaveCurrentSettingsAsDefault = 0,
        LoadUserDefault = 1,
        LoadManufacturerDefault = 2,
        DataNotAvailable = 3
    }
}
