using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// A transport handler that that handles single frame communication.
    /// </summary>
    /// <seealso cref="EvveTra.Can.J1939.IParameterGroupTransportHandler" />
    public class SingleFrameTransportHandler : IParameterGroupTransportHandler
    {
        /// <summary>
        /// Gets the host.
        /// </summary>
        private IParameterGroupTransportHandlerHost _host;

        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        public bool IsInitialized => _host != null;

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Initialize(IParameterGroupTransportHandlerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Indicates if the transport handler can handle the received frame
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>True if the handler can handle the received message</returns>
        public bool CanHandleReceive(IIdentifier id)
        {
            // Whether a frame is taken depends only on the factory's single-frame lookup for the
            // PGN; the host must be initialized first.
            return _host.ParameterGroupFactory.GetIsSingleFrame(id.Pgn);
        }

        /// <summary>
        /// Handles the receive.
        /// </summary>
        /// <param name="canFrame">The can frame.</param>
        /// <param name="context">The context in which the frame is received.</param>
        /// <returns>A tuple containing parameter group and sourceinfo fro the actual transfer</returns>
        public (IParameterGroup parameterGroup, SourceInfo sourceInfo) HandleReceive(CanFrame canFrame, CanFrameReceivedContext context)
        {
            // Set before decoding, so a frame that fails to decode is still kept from other
            // transport handlers.
            context.StopProgagation = true;

            IParameterGroup pg;
            // A single-frame transfer is described by this one frame.
            var sourceInfo = new SourceInfo(canFrame);
            
            // A decode failure does not drop the frame. The partly decoded group from the
            // exception is returned, with a warning on the source info.
            try
            {
                pg = _host.ParameterGroupFactory.Create(canFrame);
            }
            catch (CreateParameterGroupException exp)
            {
                // This can be null if the factory could not build any group; callers get the tuple
                // anyway.
                pg = exp.ParameterGroup;

                // Reads InnerException.Message, so the exception is assumed to always carry an
                // inner exception.
                sourceInfo.AddWarning("An error occured when decoding parametergroup. Note that data may not be valid!. Exception details: " + exp.InnerException.Message);
            }

            return (pg, sourceInfo);
        }

        /// <summary>
        /// Handles the writing of parameter groups
        /// </summary>
        /// <param name="pg">The parameter group to send</param>
        /// <param name="destinationAddress">The destionation node address</param>
        /// <param name="connectionMethod">The desired connection method</param>
        public void HandleWrite(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod)
        {
            // The destination address and connection method are not used here; the frame is built
            // from the group's own identifier and data.
            var frame = new CanFrame(pg.ToCanIdentifier(), pg.GetData(), pg.IsExtended);
            _host.Write(frame);
        }

        /// <summary>
        /// Indicates if the handler can send the parameter group.
        /// </summary>
        /// <param name="parameterGroup">The parameter group to send</param>
        /// <param name="destinationAddress">The destionation node address</param>
        /// <param name="connectionMethod">The desired connectionmethod</param>
        public bool CanHandleWrite(IParameterGroup parameterGroup, int destinationAddress, ConnectionMethod connectionMethod)
        {
            // Only the PGN decides; the destination and connection method do not matter for single
            // frames.
            return _host.ParameterGroupFactory.GetIsSingleFrame(parameterGroup.Pgn);
        }
    }
}
