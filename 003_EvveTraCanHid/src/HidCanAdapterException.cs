/*
 * Exception type that carries only a caller-supplied message, passed straight to Exception.
 */
using System;

namespace EvveTra.Can.Hid
{
    public class HidCanAdapterException : Exception
    {
        public HidCanAdapterException(string message)
            : base(message)
        {
        }
    }


}
