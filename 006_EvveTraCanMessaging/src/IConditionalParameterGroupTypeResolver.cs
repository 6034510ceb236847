/*
 * Lets code choose among several types registered for one PGN from the frame's addresses and data.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public interface IConditionalParameterGroupTypeResolver
    {
        /// <summary>
        /// Returning null declines and passes the decision to the next resolver.
        /// </summary>
        Type Resolve(int pgn, ConditionalParameterGroupTypeResolverContext context);
        /// <summary>
        /// Within one assembly, resolvers with higher values are asked first.
        /// </summary>
        byte Priority { get; }
    }
}
