using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Infrastructure.Logging;
using EvveTra.Infrastructure.Threading;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// A node on the bus: claims an address, runs the received, request and update handlers and
    /// the recurring actions of its configuration, and sends through the communicator that the
    /// configuration gives for the adapter. Writes made before an address is claimed wait until
    /// one is, and then go out with it as their source.
    /// </summary>
    public abstract class J1939ControllerBase : IJ1939Controller
    {
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<J1939ControllerBase>();
        private readonly J1939ControllerConfiguration _configuration;
        private readonly IJ1939CanCommunicator _communicator;
        private readonly ControllerHandlerHost _host;
        private readonly J1939AddressClaimer _addressClaimer;
        private readonly DeferredSendRecurringAction _deferredSend;
        private readonly List<ScheduledAction> _scheduledActions = new List<ScheduledAction>();
        private readonly WorkerThread _scheduler;

        public event ParameterGroupUpdatedDelegate ParameterGroupUpdated;
        public event EventHandler<ParameterGroupRequestedEventArgs> ParameterGroupRequested;
        public event EventHandler<AddressStateChangedEventArgs> AddressChanged;

        /// <summary>
        /// Raised after the received handlers have run.
        /// </summary>
        public event ParameterGroupReceivedDelegate ParameterGroupReceived;

        public event ParameterGroupDiscardedDelegate ParameterGroupDiscarded
        {
            add => _communicator.ParameterGroupDiscarded += value;
            remove => _communicator.ParameterGroupDiscarded -= value;
        }

        public event CanFrameReceivedDelegate CanFrameReceived
        {
            add => _communicator.CanFrameReceived += value;
            remove => _communicator.CanFrameReceived -= value;
        }

        public event CanFrameSentDelegate CanFrameSent
        {
            add => _communicator.CanFrameSent += value;
            remove => _communicator.CanFrameSent -= value;
        }

        public byte Address => _addressClaimer.Address;

        public bool IsAddressClaimed => _addressClaimer.AddressClaimed;

        public ICanAdapter CanAdapter => _communicator.CanAdapter;

        public IParameterGroupFactory ParameterGroupFactory => _communicator.ParameterGroupFactory;

        public bool IsStarted => _communicator.IsStarted;

        protected J1939ControllerBase(J1939ControllerConfiguration controllerConfiguration, ICanAdapter canAdapter)
        {
            _configuration = controllerConfiguration;
            _communicator = controllerConfiguration.GetCanCommunicatorInstance(canAdapter);
            // The lambda reads _addressClaimer when it is called, not now, so the host can be
            // built before the claimer is assigned below, and it always sees the current address.
            _host = new ControllerHandlerHost(controllerConfiguration, _communicator, () => _addressClaimer.Address,
                HandleParameterGroupRequested, HandleParameterGroupUpdated, AddScheduledAction);
            _addressClaimer = new J1939AddressClaimer(_host, controllerConfiguration);
            // Re-raised with the controller as sender, so subscribers never see the claimer.
            _addressClaimer.AddressChanged += (sender, e) => AddressChanged?.Invoke(this, e);
            foreach (var handler in controllerConfiguration.ParameterGroupTransportHandlers.OfType<ConnectionManagementTransportHandler>())
            {
                // Read at call time, so the transport handlers pick up an address claimed or
                // changed after construction.
                handler.GetAddress = () => _addressClaimer.Address;
            }

            foreach (var handler in controllerConfiguration.ParameterGroupReceivedHandlers)
            {
                handler.Initialize(_host);
            }
            foreach (var handler in controllerConfiguration.ParameterGroupRequestHandlers)
            {
                handler.Initialize(_host);
            }
            foreach (var handler in controllerConfiguration.ParameterGroupUpdateHandlers)
            {
                handler.Initialize(_host);
            }
            foreach (var recurringAction in controllerConfiguration.RecurringActions)
            {
                AddRecurringAction(recurringAction);
            }
            // Added after the configured actions. Due actions run in list order, so on a tick
            // where both are due the configured ones run first.
            _deferredSend = new DeferredSendRecurringAction(_communicator);
            AddRecurringAction(_deferredSend);

            // Scheduled actions are checked every 10 ms, so none runs more precisely than that.
            _scheduler = new WorkerThread(RunScheduledActions, "J1939 controller scheduler", TimeSpan.FromMilliseconds(10));
            // Subscribed only after every handler is initialized and every action added, so no
            // received group reaches a half-built controller.
            _communicator.ParameterGroupReceived += HandleParameterGroupReceived;
        }

        protected abstract void OnParameterGroupReceived(IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context);

        /// <summary>
        /// The controller's own answer to a request, or null.
        /// </summary>
        protected abstract IParameterGroup OnParameterGroupRequested(int requestedPgn, IParameterGroup requestSource);

        protected abstract void OnParameterGroupUpdated(IParameterGroup parameterGroup, ParameterGroupUpdateContext context);

        /// <summary>
        /// Starts the communicator, the scheduled actions and the address claim.
        /// </summary>
        public void Start()
        {
            // The communicator starts first so the claim can be sent and answers received; Stop
            // undoes the three in reverse order.
            _communicator.Start();
            _scheduler.Start();
            _addressClaimer.Start();
        }

        public void Stop()
        {
            _addressClaimer.Stop();
            _scheduler.Stop();
            _communicator.Stop();
        }

        /// <summary>
        /// Sends to every node (the global address).
        /// </summary>
        public void Write(IParameterGroup pg)
        {
            Write(pg, J1939.GlobalAddress);
        }

        public void Write(IParameterGroup pg, int destinationAddress)
        {
            Write(pg, destinationAddress, ConnectionMethod.None);
        }

        public void Write(IParameterGroup pg, ConnectionMethod connectionMethod)
        {
            // Uses the destination already stored on the group.
            Write(pg, pg.DestinationAddress, connectionMethod);
        }

        public void Write(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod)
        {
            // Before a claim, the destination is stored on the group and the group is queued. The
            // source is left unset here; it is only set when the group goes out with the claimed
            // address.
            if (!IsAddressClaimed)
            {
                pg.DestinationAddress = destinationAddress;
                _deferredSend.Enqueue(pg, connectionMethod);
                return;
            }

            // Any source the caller set is overwritten with the claimed address.
            pg.SourceAddress = Address;
            _communicator.Write(pg, destinationAddress, connectionMethod);
        }

        public void Write(CanFrame canFrame)
        {
            // Raw frames bypass the address check and are never deferred.
            _communicator.Write(canFrame);
        }

        private void HandleParameterGroupReceived(IParameterGroup parameterGroup, SourceInfo sourceInfo)
        {
            // Claims reach the claimer before any handler runs, so a handler that stops
            // propagation cannot hide an address conflict.
            if (parameterGroup is IsoAddressClaimPg addressClaim)
            {
                _addressClaimer.CheckAddressClaimReceived(addressClaim);
            }

            var context = new ParameterGroupReceivedContext();
            foreach (var handler in _configuration.ParameterGroupReceivedHandlers)
            {
                handler.Handle(parameterGroup, sourceInfo, context);
                // Stopping propagation skips only the remaining handlers. OnParameterGroupReceived
                // and the event still run, and they get the same context.
                if (context.PropagationStopped)
                {
                    break;
                }
            }

            OnParameterGroupReceived(parameterGroup, sourceInfo, context);
            ParameterGroupReceived?.Invoke(parameterGroup, sourceInfo);
        }

        /// <summary>
        /// Gathers the answers of the request handlers, of the controller itself and of the
        /// ParameterGroupRequested event.
        /// </summary>
        private IEnumerable<IParameterGroup> HandleParameterGroupRequested(int pgn, IParameterGroup requestSource)
        {
            var responses = new List<IParameterGroup>();
            foreach (var handler in _configuration.ParameterGroupRequestHandlers)
            {
                // A handler may return null, which counts as no answers.
                responses.AddRange(handler.Handle(pgn, requestSource) ?? Enumerable.Empty<IParameterGroup>());
            }

            var response = OnParameterGroupRequested(pgn, requestSource);
            if (response != null)
            {
                responses.Add(response);
            }

            var args = new ParameterGroupRequestedEventArgs(pgn, requestSource);
            ParameterGroupRequested?.Invoke(this, args);
            // Null entries added by subscribers are dropped. Answers come in order: handlers, then
            // the controller, then the event.
            responses.AddRange(args.Responses.Where(r => r != null));

            return responses;
        }

        private void HandleParameterGroupUpdated(IParameterGroup parameterGroup)
        {
            var context = new ParameterGroupUpdateContext();
            foreach (var handler in _configuration.ParameterGroupUpdateHandlers)
            {
                handler.Handle(parameterGroup, context);
                if (context.PropagationStopped)
                {
                    break;
                }
            }

            OnParameterGroupUpdated(parameterGroup, context);
            ParameterGroupUpdated?.Invoke(parameterGroup);
        }

        private void AddRecurringAction(IRecurringActionHandler recurringAction)
        {
            // First due at creation time, so the action runs on the first tick after Start.
            var scheduledAction = new ScheduledAction(recurringAction, SystemTime.Now);
            scheduledAction.Initialize(_host);
            AddScheduledAction(scheduledAction);
        }

        private void AddScheduledAction(ScheduledAction scheduledAction)
        {
            lock (_scheduledActions)
            {
                _scheduledActions.Add(scheduledAction);
            }
        }

        /// <summary>
        /// Runs every 10 ms on the scheduler thread: each due action runs under its
        /// synchronization object; a recurring one is then due again after its interval, a
        /// one-shot one is dropped.
        /// </summary>
        private void RunScheduledActions()
        {
            ScheduledAction[] dueActions;
            var now = SystemTime.Now;
            lock (_scheduledActions)
            {
                // Canceled actions are removed before due ones are picked, so they never run
                // again.
                _scheduledActions.RemoveAll(a => a.IsCanceled);
                dueActions = _scheduledActions.Where(a => a.DesiredExecutionTime <= now).ToArray();
                // Due one-shot actions leave the list under the lock before they run, so a slow or
                // failing run is never repeated.
                _scheduledActions.RemoveAll(a => a.RecurringInterval == null && dueActions.Contains(a));
            }

            foreach (var scheduledAction in dueActions)
            {
                try
                {
                    // Code that locks the same synchronization object never runs at the same time
                    // as the action.
                    lock (scheduledAction.SyncronizationContext)
                    {
                        scheduledAction.Invoke();
                    }
                }
                catch (Exception exception)
                {
                    // A failure is logged and the loop goes on. The other due actions still run,
                    // and a recurring action is still rescheduled.
                    _logger?.LogError(exception, "Scheduled action failed");
                }

                if (scheduledAction.RecurringInterval != null)
                {
                    // Counted from the end of this run, not from the old due time. Example:
                    // interval 100 ms, due at 0, finished at 5 ms, next due at 105 ms.
                    scheduledAction.DesiredExecutionTime = SystemTime.Now.Add(scheduledAction.RecurringInterval.Value);
                }
            }
        }
    }
}
