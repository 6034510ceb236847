/*
 * Reports a multi-packet sequence problem for the PGN it carries.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class MultiPacketSequenceException : Exception
    {
        public int Pgn { get; set; }

        public MultiPacketSequenceException(int pgn, string message) : base(message)
        {
            Pgn = pgn;
        }
    }
}
