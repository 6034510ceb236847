/*
 * A concrete J1939 controller that passes its configuration and CAN adapter straight to the base
 * class and gives the receive, request and update hooks bodies that do nothing.
 */
using Microsoft.Extensions.Logging;

using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public class J1939Controller : J1939ControllerBase
    {
        public J1939Controller(
            J1939ControllerConfiguration controllerConfiguration,
            ICanAdapter canAdapter) : base(controllerConfiguration, canAdapter)
        {
        }

        protected override void OnParameterGroupReceived(IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context)
        {
            // Empty.
        }

        /// <summary>
        /// Returns null for every requested PGN and ignores the request source, so no parameter
        /// group is supplied here.
        /// </summary>
        protected override IParameterGroup OnParameterGroupRequested(int requestedPgn, IParameterGroup requestSource)
        {
            // Empty.

            return null;
        }

        protected override void OnParameterGroupUpdated(IParameterGroup parameterGroup, ParameterGroupUpdateContext context)
        {
            // Empty.
        }
    }
}
