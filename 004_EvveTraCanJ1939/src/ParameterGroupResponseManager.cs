/*
 * Tracks replies to J1939 requests sent through an IJ1939CanCommunicator. Each Enqueue overload
 * that expects a reply adds one ParameterGroupResponseValidator per expected source address, and
 * then writes the request. Incoming parameter groups and a 500 ms timer tick update those
 * validators under a shared reader/writer lock, and the timer resends the request for validators
 * that expired with retries left. When every validator is done, the manual reset event is set.
 * WaitAll then drains the whole batch into ParameterGroupResponseStatus objects. Cancellation sets
 * the same event and makes the next check fail all pending validators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable 618
using System.Timers;
#pragma warning restore 618
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Logging;
using EvveTra.Infrastructure.Threading;
using Microsoft.Extensions.Logging;
using Timer = System.Timers.Timer;

// ReSharper disable once CheckNamespace
namespace EvveTra.Can.J1939
{
    public class ParameterGroupResponseManager : IDisposable
    {
        /// <summary>
        /// Checked before each validator is added and again after WaitAll wakes, so a cancelled
        /// manager refuses new work.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly IJ1939CanCommunicator _communicator;
        /// <summary>
        /// Each tick re-validates every tracked request, so an expiry is seen up to half a second
        /// late. For example, a 1 s timeout is detected on the first tick between 1 s and 1.5 s.
        /// </summary>
        private readonly Timer _intervalTimer = new Timer(500);
        /// <summary>
        /// The reply handler, the timer and the cancellation check take the read lock. Adding
        /// validators and draining them in WaitAll take the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _responseValidatorsLock = new ReaderWriterLockSlim();
        private readonly List<ParameterGroupResponseValidator> _responseValidators = new List<ParameterGroupResponseValidator>();
        /// <summary>
        /// Set once all validators are done, or on cancellation. It stays set until the next
        /// validator is added.
        /// </summary>
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<ParameterGroupResponseManager>();

        /// <summary>
        /// Wires up exactly like the other constructor; the controller is stored and used as the
        /// communicator.
        /// </summary>
        [Obsolete("Use alternative constructor instead")]
        public ParameterGroupResponseManager(CancellationToken cancellationToken, IJ1939Controller controller)
        {
            _cancellationToken = cancellationToken;
            _communicator = controller;
            _communicator.ParameterGroupReceived += CommunicatorParameterGroupReceived;
            _intervalTimer.Elapsed += IntervalTimerElapsed;
            // Wakes a pending WaitAll on cancellation, so it does not sit out its 120 second wait.
            _cancellationToken.Register(() => _resetEvent.Set());
        }

        // ReSharper disable once MemberCanBeProtected.Global
        public ParameterGroupResponseManager(IJ1939CanCommunicator controller, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _communicator = controller;
            _communicator.ParameterGroupReceived += CommunicatorParameterGroupReceived;
            _intervalTimer.Elapsed += IntervalTimerElapsed;
            _cancellationToken.Register(() => _resetEvent.Set());
        }

        /// <summary>
        /// Sends without adding a validator, so WaitAll neither waits for nor reports this request.
        /// </summary>
        public void Enqueue(IParameterGroup request)
        {
            _communicator.Write(request, request.DestinationAddress);
        }

        /// <summary>
        /// Listens without sending anything. The retry count is fixed at 0, so the null request is
        /// never resent. A null sourceAddress accepts the reply from any sender.
        /// </summary>
        public void Enqueue<TResponse>(Func<TResponse, bool> acceptResponse, int? sourceAddress, TimeSpan? timeout = null) where TResponse : IParameterGroup
        {
            EnqueuRequest(null, new List<int?> { sourceAddress }, acceptResponse, timeout, 0);
        }

        public void Enqueue<TResponse>(IParameterGroup request, Func<TResponse, bool> acceptResponse = null,
            TimeSpan? timeout = null, int retryCount = 0) where TResponse : IParameterGroup
        {
            // The reply is expected from the same address the request is sent to.
            var responseSourceAddresses = new List<int?> { request.DestinationAddress};
            // The validator is registered before Write, so a reply that arrives while Write is
            // still running already finds it.
            EnqueuRequest(request, responseSourceAddresses, acceptResponse, timeout, retryCount);
            _communicator.Write(request, request.DestinationAddress);
        }

        /// <summary>
        /// Lets the reply come from an address other than the one the request is sent to.
        /// </summary>
        public void Enqueue<TResponse>(IParameterGroup request, int? responseSourceAddress, Func<TResponse, bool> acceptResponse = null,
            TimeSpan? timeout = null, int retryCount = 0) where TResponse : IParameterGroup
        {
            var responseSourceAddresses = new List<int?> { responseSourceAddress };
            EnqueuRequest(request, responseSourceAddresses, acceptResponse, timeout, retryCount);
            _communicator.Write(request, request.DestinationAddress);
        }

        /// <summary>
        /// Adds one validator per address and sends the request once, to the global address. An
        /// empty address list tracks nothing but still sends.
        /// </summary>
        public void EnqueueMultiResponseRequest<TResponse>(IParameterGroup request, IEnumerable<int> sourceAddresses,
            Func<TResponse, bool> acceptResponse = null, TimeSpan? timeout = null, int retryCount = 0) where TResponse : IParameterGroup
        {
            EnqueuRequest(request, sourceAddresses.Select(a => (int?)a), acceptResponse, timeout, retryCount);
            _communicator.Write(request, J1939.GlobalAddress);
        }

        /// <summary>
        /// With throwOnFailure set, a batch containing any unsuccessful status throws, and the
        /// statuses then travel only inside the exception.
        /// </summary>
        public async Task<IEnumerable<ParameterGroupResponseStatus>> WaitAll(bool throwOnFailure = false)
        {
            _responseValidatorsLock.EnterReadLock();
            try
            {
                // Returns at once when nothing is tracked. Only a reply or a tick that finds
                // validators sets the event, so otherwise the wait would run to the time limit.
                if (!_responseValidators.Any())
                {
                    return Enumerable.Empty<ParameterGroupResponseStatus>();
                }
            }
            finally
            {
                _responseValidatorsLock.ExitReadLock();
            }

            // The event stays set, so a batch that finished before this call passes straight
            // through.
            await WaitHandleAsyncFactory.FromWaitHandle(_resetEvent, TimeSpan.FromSeconds(120));

            // After cancellation this fails the pending validators and throws, and the list is
            // left uncleared.
            ValidateCancellationStatus();

            _responseValidatorsLock.EnterWriteLock();
            try
            {
                // The timer stops here; the next AddResponseValidator restarts it.
                _intervalTimer.Stop();

                var outOfBags = _responseValidators.Select(rv => new ParameterGroupResponseStatus(rv.Request, rv.Response, rv.IsSuccess, rv.IsExpired, rv.SourceAddress))
                   .ToList();

                // Cleared so the next batch starts empty; these statuses survive only in the
                // result or the exception.
                _responseValidators.Clear();

                if (throwOnFailure && outOfBags.Any(r => !r.IsSuccess))
                {
                    throw new ParameterGroupsResponseManagerValidationException(outOfBags); 
                }

                return outOfBags;
            }
            finally
            {
                _responseValidatorsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Only unsubscribes from the communicator.
        /// </summary>
        public void Dispose()
        {
            _communicator.ParameterGroupReceived -= CommunicatorParameterGroupReceived;
        }

        private void EnqueuRequest<TResponse>(IParameterGroup request, IEnumerable<int?> sourceAddresses, Func<TResponse, bool> acceptResponse,
            TimeSpan? timeout, int retries) where TResponse : IParameterGroup
        {
            ValidateCancellationStatus();

            foreach (var responseSourceAddress in sourceAddresses)
            {
                // This cast holds because the handler passes only groups whose runtime type equals
                // TResponse.
                bool AcceptBoth(IParameterGroup parameter) => acceptResponse((TResponse)parameter);

                // Without an accept predicate, any reply of the expected type counts as success.
                var responseValidator = new ParameterGroupResponseValidator(request, typeof(TResponse), acceptResponse == null ? (Func<IParameterGroup, bool>)
                    (parameter => true) : AcceptBoth, responseSourceAddress, timeout, retries);

                AddResponseValidator(responseValidator);
            }
        }

        /// <summary>
        /// Runs for every received group, under the read lock, so several validators may be updated
        /// at once.
        /// </summary>
        private void CommunicatorParameterGroupReceived(IParameterGroup parameterGroup, SourceInfo sourceInfo)
        {
            _responseValidatorsLock.EnterReadLock();
            try
            {
                foreach (ParameterGroupResponseValidator responseValidator in _responseValidators)
                {
                    // A validator with a null SourceAddress accepts a matching reply from any
                    // sender.
                    if (responseValidator.SourceAddress.HasValue && parameterGroup.SourceAddress != responseValidator.SourceAddress.GetValueOrDefault())
                    {
                        continue;
                    }

                    // The runtime type must equal the expected type exactly; a derived type does
                    // not match.
                    if (responseValidator.ExpectedResponseType == parameterGroup.GetType())
                    {
                        _logger?.LogInformation("Response received for {rv},  response:  {parameterGroupName}", responseValidator, parameterGroup.GetName());
                        responseValidator.OnResponseReceived(parameterGroup);
                    }
                }

                // All is true on an empty list, so this check keeps the event from being set when
                // nothing is tracked.
                if (_responseValidators.Any())
                {
                    if (_responseValidators.All(rv => rv.IsDone))
                    {
                        _resetEvent.Set();
                    }
                }
            }
            finally
            {
                _responseValidatorsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Validate marks validators whose deadline has passed. The event is set only once every
        /// validator is done.
        /// </summary>
        private void IntervalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _responseValidatorsLock.EnterReadLock();
            try
            {
                foreach (var responseValidator in _responseValidators)
                {
                    responseValidator.Validate();
                }

                if (_responseValidators.Any())
                {
                    if (_responseValidators.All(rv => rv.IsDone))
                    {
                        _logger?.LogInformation("Validation all is done");
                        _intervalTimer.Stop();
                        _resetEvent.Set();
                    }
                }

                // An expired validator with retries left is not done, so it cannot have set the
                // event above. InitRetry gives it a fresh deadline, and the request is rewritten
                // to Request.DestinationAddress, separately for each retrying validator.
                var retryResponseValidators = _responseValidators.Where(rv => rv.ShouldRetry);
                foreach (var responseValidator in retryResponseValidators)
                {
                    responseValidator.InitRetry();
                    _logger?.LogInformation("Execute retry {RetryCount} for address: {SourceAddress}, request {Name}",
                        responseValidator.RetryCount, responseValidator.SourceAddress, responseValidator.Request.GetName());
                    _communicator.Write(responseValidator.Request, responseValidator.Request.DestinationAddress);
                }
            }
            finally
            {
                _responseValidatorsLock.ExitReadLock();
            }
        }

        private void AddResponseValidator(ParameterGroupResponseValidator responseValidator)
        {
            ValidateCancellationStatus();

            _responseValidatorsLock.EnterWriteLock();
            try
            {
                // The timer starts with a validator added while it is stopped. WaitAll stops it,
                // and so does its tick once everything is done.
                if (!_intervalTimer.Enabled)
                {
                    _intervalTimer.Start();
                }

                _responseValidators.Add(responseValidator);
                // Reset here, so a reply that completes the validators before WaitAll is not lost.
                _resetEvent.Reset();
            }
            finally
            {
                _responseValidatorsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Marks every unfinished validator as failed and expired, so their statuses read as
        /// failures, and then throws ApplicationException.
        /// </summary>
        private void ValidateCancellationStatus()
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                _responseValidatorsLock.EnterReadLock();
                try
                {
                    _responseValidators.ForEach(rv => rv.Fail());
                }
                finally
                {
                    _responseValidatorsLock.ExitReadLock();
                }

                throw new ApplicationException("Cancellation was requested");
            }
        }
    }
}
