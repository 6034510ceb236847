/*
 * Reports an expired multi-packet frame for the PGN it carries.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class MultiPacketFrameExpiredException : Exception
    {
        public int Pgn { get; set; }

        public MultiPacketFrameExpiredException(int pgn, string message) : base(message)
        {
            Pgn = pgn;
        }
    }
}
