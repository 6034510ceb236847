/*
 * Reports an identifier problem for the PGN it carries.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class InvalidIdentifierException : Exception
    {
        public int Pgn { get; set; }

        public InvalidIdentifierException(int pgn, string message) : base(message)
        {
            Pgn = pgn;
        }
    }
}
