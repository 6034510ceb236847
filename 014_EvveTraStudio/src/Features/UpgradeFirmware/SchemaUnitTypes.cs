namespace EvveTra.Studio.Features.UpgradeFirmware
{
    /// <summary>
    /// Unit type ids (the product codes of the firmware's unit types) of the units that cannot be
    /// bootloaded over the hub. The repository holds no product codes for these four types (017's
    /// ProductCodes lists none of them): the values below are unused codes that stand in until the
    /// real ones are known, so no unit type in a firmware matches them yet.
    /// </summary>
    public enum SchemaUnitTypes : byte
    {
        FourRelayUnit = 0xF0,
        SixChannelPwmLedDriver = 0xF1,
        Ecom422 = 0xF2,
        Ecom232 = 0xF3
    }
}
