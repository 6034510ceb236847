using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// A handler that can be hooked to a J1939Controller to 
    /// handle when a parameter group is updated.
    /// </summary>
    public interface IParameterGroupUpdateHandler : IHandler<IParameterGroupUpdateHandlerHost>
    {
        /// <summary>
        /// Handles the specified parameter group.
        /// </summary>
        /// <param name="parameterGroup">The parameter group.</param>
        /// <param name="context">The context in which the update is handled.</param>
        void Handle(IParameterGroup parameterGroup, ParameterGroupUpdateContext context);
    }
}
