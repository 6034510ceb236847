using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// A handler that can be hooked to a J1939Controller to 
    /// handle specific transport. 
    /// </summary>
    public interface IParameterGroupTransportHandler
    {
        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        void Initialize(IParameterGroupTransportHandlerHost host);

        /// <summary>
        /// Determines if the transport handler can handle the received identifier. Handlers are
        /// selected based on pgn and precedence is prioritized based on the order they are 
        /// added to the host.
        /// </summary>
        /// <param name="id">The can identifier.</param>
        bool CanHandleReceive(IIdentifier id);

        /// <summary>
        /// Handles the received specified message from the can bus
        /// </summary>
        /// <param name="canFrame">The can frame.</param>
        /// <param name="context">The context for the current transfer.</param>
        /// <returns>A tuple containing the received parameter group and the source info of the transfer</returns>
        (IParameterGroup parameterGroup, SourceInfo sourceInfo) HandleReceive(CanFrame canFrame, CanFrameReceivedContext context);
        /// <summary>
        /// Determines if the transport handler can send the current pg.
        /// </summary>
        /// <param name="parameterGroup">The parameter group to send</param>
        /// <param name="destinationAddress">The destionation node address</param>
        /// <param name="connectionMethod">The method of the transfer protocol to be used</param>
        bool CanHandleWrite(IParameterGroup parameterGroup, int destinationAddress, ConnectionMethod connectionMethod);

        /// <summary>
        /// Handles the sending of a parameter group 
        /// </summary>
        /// <param name="parameterGroup">The parameter group to send</param>
        /// <param name="destinationAddress">The destionation node address</param>
        /// <param name="connectionMethod">The method of the transfer protocol to be used</param>
        void HandleWrite(IParameterGroup parameterGroup, int destinationAddress, ConnectionMethod connectionMethod);
    }

    
}
