/*
 * Supplies the J1939 answers for the generic parameter-group factory: whether a PGN fits in one
 * frame, a readable PGN name, and an identifier decoded from a raw CAN id. The instance overrides
 * pass straight to the static helpers, so both forms give the same results.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// J1939 specific implementation of IParameterGroupFactory
    /// </summary>
    public class J1939ParameterGroupFactory : AttributeParameterGroupFactory
    {
        /// <summary>
        /// Only PGN 0xFED8 is reported as multi-frame. The proprietary range, the listed PGNs and
        /// every unknown PGN count as single frame.
        /// </summary>
        public static bool IsSingleFrame(int pgn)
        {
            // see https://copperhilltech.com/blog/j1939-20-messages-proprietary-b-pgn-range/
            if (0xFF00 <= pgn && pgn <= 0xFFFF) return true; // Single frame proprietary

            switch (pgn)
            {
                case 0xE800:
                case 0xEA00:
                case 0xEB00:
                case 0xEC00:
                case 0xEE00:
                case 0xFDF6:
                    return true;
                case 0xFED8:
                    return false;
                default:
                    return true; // note! We assume that all messages are single frame unless we know otherwise
            }
        }

        public override string GetPgnName(int pgn)
        {
            if (0xFF00 <= pgn && pgn <= 0xFFFF) return "Single frame proprietary, Destination Global";


            switch (pgn)
            {
                case 0xE800:
                    return "ISO Acknowledgment";
                case 0xEA00:
                    return "ISO Request";
                case 0xEB00:
                    return "ISO Transport protocol Data Transfer";
                case 0xEC00:
                    return "Connection Management; BAM; RTS";
                case 0xEE00:
                    return "ISO Address Claim";
                case 0xFDF6:
                    return "Utility Phase A Basic Ac QuantitiesB";
                default:
                    return "Unknown";
            }
        }

        public static bool IsSingleFrame(int canId, bool isExtended)
        {
            // The PGN comes from the decoded id. For 0x18FED800 the PF is 0xFE, so the id is PDU2,
            // keeps PS 0xD8 and gives 0xFED8, which returns false. For 0x18EB2010 the id is PDU1,
            // so destination 0x20 is dropped and the PGN is 0xEB00, which returns true.
            return IsSingleFrame(J1939Id.FromCanId(canId, isExtended).Pgn);
        }


        public J1939ParameterGroupFactory()
        {
            // Passes the runtime type's assembly, so a subclass declared in another assembly
            // registers that assembly rather than this one.
            AddAssembly(GetType().Assembly);
        }



        public override bool GetIsSingleFrame(int pgn)
        {
            return IsSingleFrame(pgn);
        }

        public override bool GetIsSingleFrame(int canId, bool isExtended)
        {
            return IsSingleFrame(canId, isExtended);
        }

        public override IIdentifier CreateIdentifier(int canId, bool isExtended)
        {
            return  J1939Id.FromCanId(canId, isExtended);
        }
    }
}
