/*
 * DC source instance byte values; 0 marks an invalid instance, and 1–3 name battery banks.
 */
namespace EvveTra.Can.Rv.Dgns.DcSourceStatus
{
    public enum Instance : byte
    {
        Invalid = 0,
        MainHouseBatteryBank = 1,
        ChassisStartBattery = 2,
        SecondHouseBatteryBank = 3
    }
}
