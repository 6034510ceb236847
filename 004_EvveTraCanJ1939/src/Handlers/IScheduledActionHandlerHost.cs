using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using System;
using System.Collections.Generic;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Host for <see cref="IRecurringActionHandler"/>
    /// Provides actions for <see cref="IRecurringActionHandler"/> to interact with host.
    /// </summary>
    public interface IScheduledActionHandlerHost : IHandlerHost
    {
        /// <summary>
        /// Handles the parameter group requested.
        /// </summary>
        /// <param name="pgn">The PGN.</param>
        /// <param name="requestSource">The request source.</param>
        /// <returns>A collection of definitions matching the request. For repeated parameter groups,
        /// all possible identifiers must be returned.</returns>
        IEnumerable<IParameterGroup> OnParameterGroupRequested(int pgn, IParameterGroup requestSource);
        /// <summary>
        /// Handles the parameter group updated.
        /// </summary>
        /// <param name="updatedParameterGroup">The updated parameter group.</param>
        void OnParameterGroupUpdated(IParameterGroup updatedParameterGroup);
        /// <summary>
        /// Adds a scheduled action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="desiredExecutionTime">The desired execution time.</param>
        /// <returns>The scheduled action</returns>
        ScheduledAction AddScheduledAction(Action action, DateTime desiredExecutionTime);
    }
}
