using System;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Representation of a J1939 scheduled action. 
    /// </summary>
    public class ScheduledAction
    {
        /// <summary>
        /// Indicates if the scheduled action is initialized.
        /// </summary>
        public bool IsInitialized => _recurringAction == null || _recurringAction.IsInitialized;

        /// <summary>
        /// An object that is used for blocking during execution.
        /// </summary>
        public object SyncronizationContext => _recurringAction == null ? _syncronizationContext : _recurringAction.SyncronizationContext;

        /// <summary>
        /// If set to true, the scheduled event will be canceled on next check.
        /// </summary>
        public bool IsCanceled { get; private set; }
        /// <summary>
        /// The desired execution time of the action.
        /// </summary>
        public DateTime DesiredExecutionTime { get; set; }

        /// <summary>
        /// Gets the time interval if this action is recurring.
        /// </summary>
        public TimeSpan? RecurringInterval { get; private set; }

        /// <summary>
        /// Syncronization context.
        /// </summary>
        private readonly object _syncronizationContext = new object();

        /// <summary>
        /// Actual handler action
        /// </summary>
        private readonly Action _action;

        /// <summary>
        /// The recurring action.
        /// </summary>
        private readonly IRecurringActionHandler _recurringAction;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="action">Action to execute.</param>
        /// <param name="desiredExecutionTime">Desired execution time.</param>
        public ScheduledAction(Action action, DateTime desiredExecutionTime)
        {
            // A one-shot action has no recurring handler, so IsInitialized is always true and
            // RecurringInterval stays null.
            _action = action;
            DesiredExecutionTime = desiredExecutionTime;
        }

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Initialize(IScheduledActionHandlerHost host) => _recurringAction?.Initialize(host);

        /// <summary>
        /// Creates a new instance of the <see cref="ScheduledAction"/> class.
        /// </summary>
        /// <param name="recurringAction">The reccuring action.</param>
        /// <param name="desiredExecutionTime">Time of initial triggering of the action.</param>
        public ScheduledAction(IRecurringActionHandler recurringAction, DateTime desiredExecutionTime)
        {
            // The recurring handler supplies the action, the interval and the lock object that
            // SyncronizationContext returns.
            _recurringAction = recurringAction;
            _action = recurringAction.Handle;
            DesiredExecutionTime = desiredExecutionTime;
            // The interval is copied once; a handler that changes its interval later does not
            // affect this schedule.
            RecurringInterval = recurringAction.RecurringInterval;
        }

        /// <summary>
        /// Invokes the scheduled action
        /// </summary>
        public void Invoke() => _action.Invoke();

        /// <summary>
        /// Cancels the schedudled action
        /// </summary>
        public void Cancel() => IsCanceled = true;
    }
}
