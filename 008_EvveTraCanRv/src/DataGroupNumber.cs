/*
 * Numeric data group numbers that name message types, as in the ParameterGroup attribute on
 * GenericAlarmStatus. Some values need 17 bits, such as 0x1FFB7, so the enum keeps its default int
 * type.
 */
namespace EvveTra.Can.Rv
{
    public enum DataGroupNumber
    {
        Proprietary = 0xEF00,
        ProductIdentification = 0xFEEB,
        RequestForDgn = 0xEA00,
        AddressClaimed = 0xEE00,
        TankStatus = 0x1FFB7,
        DiagnosticMessage = 0x1FECA,
        HydralicPumpStatus = 0x1FFEA,
        LevelingControlStatus = 0x1FFED,
        LevelingSensorStatus = 0x1FFEB,
        LevelingSensorCommand = 0x1FFEE,
        LevelingJackStatus = 0x1FFEC,
        WaterHeaterStatus = 0x1FFF7,
        CircularPumpStatus = 0x1FE97,
        InverterACStatus1 = 0x1FFD7,
        ChargerACStatus1 = 0x1FFCA,
        DcMotorControlCommand = 0x1FEE1,
        GenericAlarmStatus = 0x1FE9F
    }
}
