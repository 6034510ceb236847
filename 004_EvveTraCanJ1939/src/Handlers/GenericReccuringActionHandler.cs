using System;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Handler to schedule reccuring actions
    /// </summary>
    public class GenericReccuringActionHandler : IRecurringActionHandler
    {
        /// <summary>
        /// Action to perform
        /// </summary>
        private readonly Action _action;

        /// <summary>
        /// Host
        /// </summary>
        private IScheduledActionHandlerHost _host;

        /// <summary>
        /// Interval between actions
        /// </summary>
        public TimeSpan RecurringInterval { get; private set; }

        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        public bool IsInitialized => _host != null;

        /// <summary>
        /// Syncronization context
        /// </summary>
        public object SyncronizationContext { get; } = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action">Action to perform</param>
        /// <param name="recurringInterval">Interval</param>
        public GenericReccuringActionHandler(Action action, TimeSpan recurringInterval)
        {
            // The action is not checked for null here, so a null action only fails when Handle is
            // called.
            _action = action;
            // The interval is fixed at construction; a ScheduledAction copies it once when it is
            // created.
            RecurringInterval = recurringInterval;
        }

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Initialize(IScheduledActionHandlerHost host)
        {
            // Setting a non-null host is what makes IsInitialized true; nothing here clears it
            // again.
            _host = host;
        }

        /// <summary>
        /// Handles the action
        /// </summary>
        public void Handle() => _action.Invoke();
    }
}
