using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Handler to handle iso request parameter groups.
    /// </summary>
    public class IsoRequestReceivedHandler : IParameterGroupReceivedHandler
    {
        /// <summary>
        /// Logger for this class.
        /// </summary>
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<IsoRequestReceivedHandler>();

        /// <summary>
        /// Gets the host.
        /// </summary>
        private IParameterGroupReceivedHandlerHost _host;

        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        public bool IsInitialized => _host != null;

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Initialize(IParameterGroupReceivedHandlerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Handles iso request parameter groups
        /// </summary>
        /// <param name="parameterGroup">Parameter group</param>
        /// <param name="sourceInfo">Info about the source</param>
        /// <param name="context">The context in which the parameter group was received.</param>
        public void Handle(IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context)
        {
            // Anything that is not an ISO request is left for the other received handlers.
            if (!CanHandle(parameterGroup))
                return;
            // Propagation stops before the request is answered, so no later handler sees an ISO
            // request.
            context.StopProgagation();

            if(parameterGroup is IsoRequestPg isoRequestPg )
            {
                _logger?.LogInformation("Got a ISO Request for pgn: " + isoRequestPg.RequestedPgn.ToString());

                // Only the node addressed, or every node for a global request, answers.
                if (parameterGroup.DestinationAddress != _host.GetAddress() && parameterGroup.DestinationAddress != J1939.GlobalAddress)
                    return;

                // A null result from the host is treated as empty, so it ends in the negative
                // acknowledgement branch instead of throwing.
                var parameterGroups = _host.OnParameterGroupRequested(isoRequestPg.RequestedPgn, isoRequestPg) ?? Enumerable.Empty<IParameterGroup>();

                // Any() and the foreach each enumerate the sequence, so a lazy sequence is
                // evaluated twice.
                if (parameterGroups.Any())
                {
                    // Each response goes back to the requester's source address, using the
                    // connection method the request arrived with.
                    foreach(var pg in parameterGroups)
                        _host.Write(pg, isoRequestPg.SourceAddress, sourceInfo.ConnectionMethod);
                }
                else if(parameterGroup.DestinationAddress == _host.GetAddress())
                {
                    // A negative acknowledgement is sent only when the request was addressed to
                    // this controller, so unanswered broadcast requests stay silent.
                    var nak = new IsoAcknowledgmentPg()
                    {
                        RequestedPgn = isoRequestPg.RequestedPgn,
                        ControlByte = Pgns.Acknowledgement.AckStatus.NegativeAck,
                    };

                    _host.Write(nak, parameterGroup.SourceAddress, sourceInfo.ConnectionMethod);
                }
            }
            
        }

        /// <summary>
        /// Determines if the parameter group is handleable.
        /// </summary>
        /// <param name="parameterGroup">Parameter group.</param>
        /// <returns>True if it's handleable</returns>
        private bool CanHandle(IParameterGroup parameterGroup)
        {
            // Only the type is checked; the requested PGN is not.
            return parameterGroup is IsoRequestPg;
        }
    }
}
