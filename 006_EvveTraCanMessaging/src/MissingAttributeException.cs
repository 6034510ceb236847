/*
 * Thrown when a ParameterGroupBase subclass reads its PGN but has no ParameterGroupAttribute
 * declared directly on its own class.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class MissingAttributeException : Exception
    {
        public Type Type { get; set; }

        public MissingAttributeException(Type type) : base("Class derived from ParameterGroup must have a ParameterGroupAttribute or override the Pgn property. Add the missing attribute to " + type.FullName)
        {
            Type = type;
        }
    }
}
