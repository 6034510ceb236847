/*
 * Chooses the concrete connection management type for PGN 60416, where all subtypes share one PGN
 * and differ only by the group function code in the first data byte. IsMatch checks whether a
 * given type fits that byte, and Resolve returns the type itself. Both use the same five mappings.
 */
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.J1939.Pgns.ConnectionManagement;
using EvveTra.Can.Messaging;
using System;


namespace EvveTra.Can.J1939.Pgns
{
    public class J1939ConditionalParameterGroupTypeResolver : IConditionalParameterGroupTypeResolver
    {
        public byte Priority => 0;

        public bool IsMatch(int pgn, Type type, byte[] data)
        {
            // No other PGN matches here, and Resolve likewise returns null for any other PGN.
            if (pgn != 60416)
            {
                return false;
            }

            // Reads byte 0 without a length check, so data must hold at least one byte. Example: a
            // first byte equal to ClearToSend matches only typeof(ConnectionManagementCts).
            switch ((GroupFunctionCode)data[0])
            {
                case GroupFunctionCode.RequestToSend:
                    return type == typeof(ConnectionManagementRts);
                case GroupFunctionCode.ClearToSend:
                    return type == typeof(ConnectionManagementCts);
                case GroupFunctionCode.BrodcastAnnounceMessage:
                    return type == typeof(ConnectionManagementBam);
                case GroupFunctionCode.EndOfMessage:
                    return type == typeof(ConnectionManagementEom);
                case GroupFunctionCode.Abort:
                    return type == typeof(ConnectionManagementAbort);
                default:
                    // Unknown codes match no type, and Resolve returns null for them.
                    return false;

            }
        }

        public Type Resolve(int pgn, ConditionalParameterGroupTypeResolverContext context)
        {
            if (pgn != 60416)
            {
                return null;
            }

            switch ((GroupFunctionCode)context.Data[0])
            {
                case GroupFunctionCode.RequestToSend:
                    return typeof(ConnectionManagementRts);
                case GroupFunctionCode.ClearToSend:
                    return typeof(ConnectionManagementCts);
                case GroupFunctionCode.BrodcastAnnounceMessage:
                    return typeof(ConnectionManagementBam);
                case GroupFunctionCode.EndOfMessage:
                    return typeof(ConnectionManagementEom);
                case GroupFunctionCode.Abort:
                    return typeof(ConnectionManagementAbort);
                default:
                    return null;

            }
        }
    }

}
