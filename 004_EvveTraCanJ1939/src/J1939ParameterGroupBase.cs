using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public abstract class J1939ParameterGroupBase : ParameterGroupBase
    {
        /// <summary>
        /// The casts to byte truncate addresses above 255 before the identifier is built. A PDU2
        /// identifier has no destination, so there the DestinationAddress is not used.
        /// </summary>
        public override int ToCanIdentifier()
        {
            var identifier = J1939Id.FromPgn(Pgn, (byte)SourceAddress, IsExtended);
            identifier.Priority = Priority;
            identifier.DestinationAddress = (byte)DestinationAddress;
            return identifier.ToCanIdentifier();
        }


        public override void ParseCanIdentifier(int canIdentifier)
        {
            // The PGN is not taken from the identifier; the subclass supplies it.
            var identifier = J1939Id.FromCanId(canIdentifier, true);

            SourceAddress = identifier.SourceAddress;
            DestinationAddress = identifier.DestinationAddress;
            Priority = identifier.Priority;
        }
    }
}
