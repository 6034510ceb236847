using EvveTra.Can.J1939.Handlers;
using System;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Describes a interface for handlers, that need to be invoked with a repeated interval.
    /// </summary>
    public interface IRecurringActionHandler : IHandler<IScheduledActionHandlerHost>
    {
        /// <summary>
        /// Gets the interval between invokations of the handler.
        /// </summary>
        TimeSpan RecurringInterval { get; }
        /// <summary>
        /// Handles this instance.
        /// </summary>
        void Handle();
        /// <summary>
        /// Gets the syncronization context.
        /// </summary>
        object SyncronizationContext { get; }
    }
}
