using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Common services for handlers: the controller's current address, its claim state and writing
    /// to the bus. A handler must be initialized before it uses them.
    /// </summary>
    public interface IHandlerHost
    {
        /// <summary>
        /// Gets the address of the controller.
        /// </summary>
        /// <returns>The address of the controller.</returns>
        byte GetAddress();
        /// <summary>
        /// Gets a value indicating whether this instance is address claimed.
        /// </summary>
        /// <returns>True if address has been claimed, otherwise false.</returns>
        bool IsAddressClaimed();
        /// <summary>
        /// Writes a message to the CAN Bus.
        /// </summary>
        /// <param name="pg">The parameter group.</param>
        /// <param name="destinationAddress">The destination address.</param>
        /// <param name="connectionMethod">The connection method; None lets the communicator choose.</param>
        /// <param name="sourceAddress">Custom source address</param>
        void Write(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod = ConnectionMethod.None, int? sourceAddress = null);
        /// <summary>
        /// Writes a message to the CAN Bus.
        /// </summary>
        /// <param name="pg">The pg.</param>
        void Write(IParameterGroup pg);
    }
}
