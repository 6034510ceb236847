/*
 * Byte fluid kinds 0 to 6, reserved names between 7 and 13, and 14 and 15 for error and data not
 * available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.FluidLevel
{
    public enum FluidType : byte
    {
        Fuel = 0,
        FreshWater = 1,
        WasteWater = 2,
        LiveWell = 3,
        Oil = 4,
        BlackWater = 5,
        FuelGasoline = 6,
        Reserved1 = 7,
        Reserved2 = 8,
        Reserved3 = 10,
        Reserved4 = 11,
        Reserved5 = 12,
        Reserved6 = 13,
        Error = 14,
        DataNotAvailable = 15
    }
}
