using System;

namespace EvveTra.Communication.Ports
{
    /// <summary>
    /// The PC interface did not come back in time after a unit changed program.
    /// </summary>
    public class InterfaceReconnectException : Exception
    {
        public InterfaceReconnectException(string message) : base(message)
        {
        }
    }
}
