/*
 * Exception thrown by EnsureNoError when the transmit buffer overflows.
 */
using System;

namespace EvveTra.Can.Kvaser
{
    public class BufferOverflowException : Exception
    {
        public BufferOverflowException(string message)
            : base(message)
        {
        }
    }
}
