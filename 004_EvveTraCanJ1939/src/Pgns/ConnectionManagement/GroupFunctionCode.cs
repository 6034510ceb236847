namespace EvveTra.Can.J1939.Pgns.ConnectionManagement
{
    /// <summary>
    /// Group function codes as per J1939-21 section 5.10.
    /// </summary>
    public enum GroupFunctionCode : byte
    {
        /// <summary>
        /// RequestToSend
        /// </summary>
        RequestToSend = 0x10,
        /// <summary>
        /// ClearToSend
        /// </summary>
        ClearToSend = 0x11,
        /// <summary>
        /// EndOfMessage
        /// </summary>
        EndOfMessage = 0x13,
        /// <summary>
        /// BrodcastAnnounceMessage
        /// </summary>
        BrodcastAnnounceMessage = 0x20,
        /// <summary>
        /// Abort
        /// </summary>
        Abort = 0xff
    }
}
