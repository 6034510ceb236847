/*
 * Reports a data transfer problem for the CAN id it carries.
 */
using System;

namespace EvveTra.Can.Messaging
{
    public class InvalidDataTransferTypeException : Exception
    {
        public int CanId { get; set; }

        public InvalidDataTransferTypeException(int canId, string message) : base(message)
        {
            CanId = canId;
        }
    }
}
