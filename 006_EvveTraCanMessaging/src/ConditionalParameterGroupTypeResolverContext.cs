/*
 * Carries the frame details a conditional resolver uses to choose among the types registered for a
 * PGN.
 */
using System;
using System.Collections.Generic;

namespace EvveTra.Can.Messaging
{
    public class ConditionalParameterGroupTypeResolverContext
    {
        public int SourceAddress { get; set; }

        public int DestinationAddress { get; set; }

        /// <summary>
        /// The same array that is later handed to SetData of the chosen type.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// The live registered-type list of the PGN, not a copy.
        /// </summary>
        public IEnumerable<Type> AvailableTypes { get; set; }
    }
}
