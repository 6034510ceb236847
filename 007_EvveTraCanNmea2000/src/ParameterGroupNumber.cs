/*
 * Parameter group numbers used by the NMEA 2000 handlers, written partly in hex and partly in
 * decimal. Handlers cast members to int and compare them with requested or incoming PGNs, so each
 * value must equal its PGN exactly.
 */
namespace EvveTra.Can.Nmea2000
{
    public enum ParameterGroupNumber
    {
        Transfer = 51712,//0xCA00
        
        /// <summary>
        /// PGN = 0x00EA00 (59904).
        /// </summary>
        IsoRequest = 0x00EA00,
        
        /// <summary>
        /// PGN = 0x00FED8 (65240).
        /// </summary>
        IsoCommandedAddress = 0x00FED8,

        /// <summary>
        /// PGN = 0x00EE00 (60928).
        /// </summary>
        IsoAddressClaim = 0x00EE00,

        /// <summary>
        /// PGN = 0x00EF00 (61184).
        /// </summary>
        SingleFrameProprietary = 0x00EF00,

        /// <summary>
        /// The members are not in numeric order; nothing here relies on ordering, only on the
        /// explicit values.
        /// </summary>
        Alert = 126983,
        DcDetailedStatus = 127506,
        AlertText = 126985,
        AlertConfiguration = 126986,
        AlertResponse = 126984,
        BatteryStatus = 127508,
        BinaryStatusReport = 127501,
        FluidLevel = 127505,
        EngineParametersRapidUpdate = 127488,
        EngineParametersDynamic = 127489,
        TripFuelConsumptionEngine = 127497,
        Heartbeat = 126993,
        /// <summary>
        /// 0x1F014 is 126996 in decimal.
        /// </summary>
        ProductInformation = 0x1F014,
        ConfigurationInformation = 126998,//0x1F016
        /// <summary>
        /// 0x1EE00 is 126464 in decimal; the PGN list request handler answers this number.
        /// </summary>
        PgnListGroupFunction = 0x1EE00,
        NmeaRequestGroupFunction = 126208,
        /// <summary>
        /// 0x1EF00 is 126720 in decimal.
        /// </summary>
        FastPacketProprietary = 0x1EF00,
        IsoTransportProtocolDataTransfer = 60160,
        IsoTransportProtocolConnectionManagement = 60416,
        IsoAcknowledgement = 59392,
        Rudder = 127245,
        InverterStatus = 127509,
        InverterConfigurationStatus = 127511,
        WaterDepth = 128267,
        GpsRapidUpdate = 129025,
        CogAndSog = 129026,
        WindData = 130306,
        Temperature = 130312,
        ExtendedTemperature = 130316,
    }
}
