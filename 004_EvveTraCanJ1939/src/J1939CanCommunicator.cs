using System;
using System.Linq;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Joins a CAN adapter to the transport handlers of a configuration: every received frame is
    /// offered to the handlers in list order, every parameter group written goes to the first
    /// handler that can send it.
    /// </summary>
    public class J1939CanCommunicator : IJ1939CanCommunicator
    {
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<J1939CanCommunicator>();
        private readonly J1939CommunicatorConfiguration _configuration;

        public event ParameterGroupDiscardedDelegate ParameterGroupDiscarded;
        public event ParameterGroupReceivedDelegate ParameterGroupReceived;
        public event CanFrameReceivedDelegate CanFrameReceived;
        public event CanFrameSentDelegate CanFrameSent;

        public ICanAdapter CanAdapter { get; }

        public IParameterGroupFactory ParameterGroupFactory => _configuration.ParameterGroupFactory;

        public bool IsStarted { get; private set; }

        public J1939CanCommunicator(J1939CommunicatorConfiguration configuration, ICanAdapter canAdapter)
        {
            _configuration = configuration;
            CanAdapter = canAdapter;

            var host = new CanCommunicatorHandlerHost(this, (collection, sourceInfo) => ParameterGroupDiscarded?.Invoke(collection, sourceInfo));
            foreach (var handler in configuration.ParameterGroupTransportHandlers)
            {
                handler.Initialize(host);
            }
        }

        /// <summary>
        /// Opens the adapter unless it is open already and starts handling its frames.
        /// </summary>
        public void Start()
        {
            if (IsStarted)
            {
                return;
            }
            if (!CanAdapter.IsOpen)
            {
                CanAdapter.Open();
            }
            CanAdapter.FrameReceived += OnFrameReceived;
            IsStarted = true;
        }

        /// <summary>
        /// Stops handling frames; the adapter is closed unless the configuration keeps it open.
        /// </summary>
        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }
            CanAdapter.FrameReceived -= OnFrameReceived;
            if (!_configuration.KeepCanAdapterOpen)
            {
                CanAdapter.Close();
            }
            IsStarted = false;
        }

        /// <summary>
        /// Sends to every node (the global address).
        /// </summary>
        public void Write(IParameterGroup pg)
        {
            Write(pg, J1939.GlobalAddress);
        }

        public void Write(IParameterGroup pg, int destinationAddress)
        {
            Write(pg, destinationAddress, ConnectionMethod.None);
        }

        /// <summary>
        /// Sends to the group's own destination address.
        /// </summary>
        public void Write(IParameterGroup pg, ConnectionMethod connectionMethod)
        {
            Write(pg, pg.DestinationAddress, connectionMethod);
        }

        /// <summary>
        /// None (or Can) leaves the transfer to the communicator: a single frame for a
        /// single-frame group; for a multi-frame group fast packet where a handler sends it, else
        /// BAM to the global address and RTS/CTS to one node.
        /// </summary>
        public void Write(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod)
        {
            pg.DestinationAddress = destinationAddress;
            var handlers = _configuration.ParameterGroupTransportHandlers;

            if ((connectionMethod == ConnectionMethod.None || connectionMethod == ConnectionMethod.Can)
                && !ParameterGroupFactory.GetIsSingleFrame(pg.Pgn))
            {
                if (handlers.Any(h => h.CanHandleWrite(pg, destinationAddress, ConnectionMethod.Destination)))
                {
                    connectionMethod = ConnectionMethod.Destination;
                }
                else
                {
                    connectionMethod = destinationAddress == J1939.GlobalAddress ? ConnectionMethod.Bam : ConnectionMethod.RtsCts;
                }
            }

            var handler = handlers.FirstOrDefault(h => h.CanHandleWrite(pg, destinationAddress, connectionMethod));
            if (handler == null)
            {
                _logger?.LogWarning("No transport handler sends pgn {pgn} by {connectionMethod}; it is not sent", pg.Pgn, connectionMethod);
                return;
            }

            handler.HandleWrite(pg, destinationAddress, connectionMethod);
        }

        public void Write(CanFrame canFrame)
        {
            CanAdapter.Write(canFrame);
            CanFrameSent?.Invoke(canFrame);
        }

        /// <summary>
        /// Runs on the adapter's receive thread. A frame that a handler rejects (a transfer out
        /// of order, a CTS for no transfer of ours) is logged, and the next frame is handled as
        /// usual.
        /// </summary>
        private void OnFrameReceived(CanFrame canFrame)
        {
            try
            {
                CanFrameReceived?.Invoke(canFrame);

                var id = ParameterGroupFactory.CreateIdentifier(canFrame.Id, canFrame.IsExtended);
                var context = new CanFrameReceivedContext();
                foreach (var handler in _configuration.ParameterGroupTransportHandlers)
                {
                    if (!handler.CanHandleReceive(id))
                    {
                        continue;
                    }

                    var (parameterGroup, sourceInfo) = handler.HandleReceive(canFrame, context);
                    context.IsHandled = true;
                    if (parameterGroup != null)
                    {
                        ParameterGroupReceived?.Invoke(parameterGroup, sourceInfo);
                    }
                    if (context.StopProgagation)
                    {
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                _logger?.LogWarning(exception, "Received frame {canFrame} could not be handled", canFrame);
            }
        }
    }
}
