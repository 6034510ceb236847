using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public abstract class J1939ParameterGroupBase : ParameterGroupBase
    {
        /// <summary>
        /// The casts to byte truncate addresses above 255 before the identifier is built.
        /// </summary>
        public override int ToCanIdentifier()
        {
            return J1939Id.FromPgn(Pgn, (byte)SourceAddress, (byte)DestinationAddress, Priority, IsExtended).ToCanIdentifier();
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
