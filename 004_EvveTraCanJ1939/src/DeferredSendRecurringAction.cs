using System;
using System.Collections.Generic;
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939.Handlers;
using System.Collections;
using Microsoft.Extensions.Logging;
using EvveTra.Infrastructure.Logging;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Holds outgoing parameter groups until an address is claimed, then sends them with that
    /// address as the source.
    /// </summary>
    public class DeferredSendRecurringAction : IRecurringActionHandler, IHandler<IScheduledActionHandlerHost>
    {
        private IScheduledActionHandlerHost _host;
        private readonly IJ1939CanCommunicator _canCommunicator;
        private readonly Queue<Tuple<IParameterGroup, ConnectionMethod>> _sendQueue = new Queue<Tuple<IParameterGroup, ConnectionMethod>>();
        private readonly object _sendQueueLock = new object();
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<DeferredSendRecurringAction>();


        /// <summary>
        /// Polls every 10 ms while the queue is empty and slows to once a second while messages are
        /// waiting.
        /// </summary>
        public TimeSpan RecurringInterval
        {
            get

            {
                if (!IsEmpty)
                {
                    return TimeSpan.FromSeconds(1);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(10);
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_sendQueueLock)
                {
                    return _sendQueue.Count == 0;
                }
            }
        }

        public bool IsInitialized => _host != null;

        public object SyncronizationContext { get; } = new object();

        public DeferredSendRecurringAction(IJ1939CanCommunicator canCommunicator)
        {
            _canCommunicator = canCommunicator;
        }

        public void Initialize(IScheduledActionHandlerHost host)
        {
            _host = host;
        }

        public void Enqueue(IParameterGroup pg, ConnectionMethod connectionMethod)
        {
            _logger?.LogDebug($"About to enqueue deferred write of pgn {pg.Pgn}");
            lock (_sendQueueLock)
            {
                _sendQueue.Enqueue(new Tuple<IParameterGroup, ConnectionMethod>(pg, connectionMethod));
            }
        }

        public void Handle()
        {
            // Nothing is sent and the queue is kept until the host reports a claimed address.
            if (!_host.IsAddressClaimed())
                return;

            Tuple<IParameterGroup, ConnectionMethod>[] pgs;
            lock (_sendQueueLock)
            {
                if (_sendQueue.Count == 0)
                    return;

                // Copies and clears under the lock, then writes outside it, so a slow write does
                // not block Enqueue.
                pgs = _sendQueue.ToArray();
                _sendQueue.Clear();
            }

            foreach (var pg in pgs)
            {
                _logger?.LogDebug($"About to send deferred write of pgn {pg.Item1.Pgn}");
                // Overwrites the source address set when the message was queued with the address
                // claimed now.
                pg.Item1.SourceAddress = _host.GetAddress();
                _canCommunicator.Write(pg.Item1, pg.Item2);
            }
        }
    }
}
