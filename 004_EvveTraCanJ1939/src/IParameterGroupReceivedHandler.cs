using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// A handler that can be hooked to a J1939Controller to 
    /// handle received parameter groups.
    /// </summary>
    public interface IParameterGroupReceivedHandler : IHandler<IParameterGroupReceivedHandlerHost>
    {
        /// <summary>
        /// Handles the specified parameter group.
        /// </summary>
        /// <param name="parameterGroup">The parameter group.</param>
        /// <param name="sourceInfo">Info about the source</param>
        /// <param name="context">The context in which the parameter group was received.</param>
        void Handle(IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context);
    }
}
