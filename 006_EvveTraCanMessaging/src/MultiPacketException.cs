/*
 * Reports a multi-packet problem for the CAN id it carries.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class MultiPacketException : Exception
    {
        public int CanId { get; set; }

        public MultiPacketException(int canId, string message) : base(message)
        {
            CanId = canId;
        }
    }
}
