using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using System.Collections.Generic;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// A handler that can be hooked to a J1939Controller to 
    /// handle requested parameter groups.
    /// </summary>
    public interface IParameterGroupRequestHandler : IHandler<IParameterGroupRequestHandlerHost>
    {
        /// <summary>
        /// Handles the specified requested pg.
        /// </summary>
        /// <param name="requestedPg">The requested pg.</param>
        /// <param name="requestSource">The request source.</param>
        /// <returns>An collection of host requested paramter groups or an empty collection if this handler cant handle the request</returns>
        IEnumerable<IParameterGroup> Handle(int requestedPg, IParameterGroup requestSource);
    }
}
