/*
 * Raised when populating a created parameter group fails; it keeps the PGN and the partly filled
 * instance alongside the inner exception.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class CreateParameterGroupException : Exception
    {
        public int Pgn { get; set; }

        public IParameterGroup ParameterGroup { get; set; }

        public CreateParameterGroupException(int pgn, string message, Exception innerException, IParameterGroup parameterGroup) : base(message, innerException)
        {
            Pgn = pgn;
            ParameterGroup = parameterGroup;
        }
    }
}
