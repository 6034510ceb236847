namespace EvveTra.Can.Messaging
{
    /// <summary>
    ///     Describes the J1939 CAN Id
    /// </summary>
    public interface IIdentifier
    {
       /// <summary>
       /// False for 11-bit standard identifiers.
       /// </summary>
       bool IsExtended { get; }

        /// <summary>
        ///     Gets or sets the Address the message originates from
        /// </summary>
        int SourceAddress { get; set; }

        /// <summary>
        ///     Gets or sets the Address the message is sent to
        /// </summary>
        int DestinationAddress { get; set; }

        /// <summary>
        ///     Gets the Pgn from the protocol specific identifier
        /// </summary>
        int Pgn { get; }

        /// <summary>
        /// Gets oc sets the priority of the frame
        /// </summary>
        Priority Priority { get; set; }

        /// <summary>
        ///     Gets the protocol specific identifier
        /// </summary>
        /// <returns></returns>
        int ToCanIdentifier();

        /// <summary>
        ///     Parses the given identifier and assigns the relevant properties, like SourceAddress, DestinationAddress and PGN
        /// </summary>
        /// <param name="identifier"></param>
        void ParseCanIdentifier(int identifier);
    }
}
