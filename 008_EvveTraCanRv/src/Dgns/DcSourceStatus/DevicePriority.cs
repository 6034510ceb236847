/*
 * Priority byte for each DC source device kind, spaced in steps of 20, from Voltmeter at 20 up to
 * BatterySocDevice at 120.
 */
namespace EvveTra.Can.Rv.Dgns.DcSourceStatus
{
    public enum DevicePriority : byte
    {
        BatterySocDevice = 120,
        InverterCharger = 100,
        Charger = 80,
        Inverter = 60,
        VoltmeterAmmeter = 40,
        Voltmeter = 20
    }
}
