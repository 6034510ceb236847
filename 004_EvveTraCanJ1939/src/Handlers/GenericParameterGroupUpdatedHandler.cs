/*
 * Adapts a delegate into an updated-parameter-group handler. Handle passes each group and its
 * update context straight to the delegate, and IsInitialized turns true once Initialize has stored
 * a host.
 */
using System;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Handlers
{
    public class GenericParameterGroupUpdatedHandler : IParameterGroupUpdateHandler
    {
        private IParameterGroupUpdateHandlerHost _host;
        private readonly Action<IParameterGroup, ParameterGroupUpdateContext> _onReceivedAction;

        public bool IsInitialized => _host != null;

        public void Initialize(IParameterGroupUpdateHandlerHost host)
        {
            _host = host;
        }

        public GenericParameterGroupUpdatedHandler(Action<IParameterGroup, ParameterGroupUpdateContext> onReceived)
        {
            _onReceivedAction = onReceived;
        }

        public void Handle(IParameterGroup parameterGroup, ParameterGroupUpdateContext context)
        {
            _onReceivedAction(parameterGroup, context);
        }
    }
}
