/*
 * Exception raised by fast-packet encoding or reassembly; it carries the identifier of the message
 * involved.
 */
using System;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000
{
    public class FastPacketException : Exception
    {
        public IIdentifier Id { get; set; }

        public FastPacketException(IIdentifier id, string message) : base(message)
        {
            Id = id;
        }
    }
}
