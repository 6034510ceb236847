namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Pdu Format as per J1939.
    /// </summary>
    public enum PduFormat
    {
        /// <summary>
        /// PDU1 groups carry a destination address in the identifier; PDU2 groups are broadcast.
        /// </summary>
        PDU1 = 0,
        /// <summary>
        /// The enum values 0 and 1 are not identifier bit values.
        /// </summary>
        PDU2 = 1
    }

    /// <summary>
    /// Available parameter groups as per J1939-81
    /// </summary>
    public enum ParameterGroupNumber
    {
        /// <summary>
        /// IsoRequest
        /// </summary>
        IsoRequest = 59904,

        /// <summary>
        /// IsoAddressClaim
        /// </summary>
        IsoAddressClaim = 60928,

        /// <summary>
        /// IsoCommandedAddress
        /// </summary>
        IsoCommandedAddress = 65240,

        /// <summary>
        /// IsoTransportProtocolDataTransfer
        /// </summary>
        IsoTransportProtocolDataTransfer = 60160,

        /// <summary>
        /// IsoTransportProtocolConnectionManagement
        /// </summary>
        IsoTransportProtocolConnectionManagement = 60416,

        /// <summary>
        /// The name the connection management parameter groups use.
        /// </summary>
        TransportProtocolConnectionManagement = IsoTransportProtocolConnectionManagement,

        /// <summary>
        /// IsoAcknowledgment
        /// </summary>
        IsoAcknowledgment = 59392
    }
}
