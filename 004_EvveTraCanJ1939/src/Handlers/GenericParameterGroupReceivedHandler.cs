/*
 * Adapts a delegate into a received-parameter-group handler. Handle passes the group, its source
 * info and its context straight to the delegate. Write sends through the host stored by
 * Initialize, so Initialize must run before any Write.
 */
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939.Handlers
{
    public class GenericParameterGroupReceivedHandler : IParameterGroupReceivedHandler
    {
        private readonly Action<IParameterGroup, SourceInfo, ParameterGroupReceivedContext> _onReceivedAction;
        private IHandlerHost _host;

        /// <summary>
        /// True once Initialize has stored a host.
        /// </summary>
        public bool IsInitialized => _host != null;

        public GenericParameterGroupReceivedHandler(Action<IParameterGroup, SourceInfo, ParameterGroupReceivedContext> onReceived)
        {
            _onReceivedAction = onReceived;
        }

        public void Initialize(IParameterGroupReceivedHandlerHost host)
        {
            _host = host;
        }

        public void Handle(Messaging.IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context)
        {
            _onReceivedAction.Invoke(parameterGroup, sourceInfo, context);
        }


        public void Write(IParameterGroup parameterGroup, byte destinationAddress, ConnectionMethod connectionMethod)
        {
            // The byte destination widens to int for the host's Write, and the source address is
            // left for the host to supply.
            _host.Write(parameterGroup, destinationAddress, connectionMethod);
        }
    }
}
