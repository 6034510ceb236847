/*
 * Picks the concrete parameter group type for PGNs that depend on a range or on payload content,
 * and returns null when it has no answer. The global proprietary ranges and the two addressable
 * proprietary PGNs map to the generic fast-packet or single-frame types. PGN 126208 is resolved
 * from its first data byte.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;

namespace EvveTra.Can.Nmea2000.Pgns
{
    public class DefaultN2kConditionalParameterGroupTypeResolver : IConditionalParameterGroupTypeResolver
    {
        public byte Priority => 1;
        public Type Resolve(int pgn, ConditionalParameterGroupTypeResolverContext context)
        {
            // 0x1FF00-0x1FFFF (130816-131071): global fast-packet proprietary range.
            if (pgn >= 0x1FF00 && pgn <= 0x1FFFF)
                return typeof(ProprietaryFastpacketGenericPg);

            if (pgn == 126720)
            {
                return typeof(ProprietaryFastpacketGenericPg);
            }

            if (pgn >= 0xFF00 && pgn <= 0xFFFF)
                return typeof(ProprietarySingleFrameGenericPg);

            if (pgn == 61184)
            {
                return typeof(ProprietarySingleFrameGenericPg);
            }

            if (pgn == 126208)
            {
                // The first payload byte is the group function code, so Data must hold at least
                // one byte here. Acknowledge, request and command map to their types; any other
                // code gives null.
                var ctx = (GroupFunctionCode)context.Data[0];
                switch (ctx)
                {
                    case GroupFunctionCode.AcknowledgeMessage: return typeof(AcknowledgeGroupFunctionPg);
                    case GroupFunctionCode.RequestMessage: return typeof(RequestGroupFunctionPg);
                    case GroupFunctionCode.CommandMessage: return typeof(CommandGroupFunctionPg);
                }
                return null;
            }

            return null;
        }
    }

}
