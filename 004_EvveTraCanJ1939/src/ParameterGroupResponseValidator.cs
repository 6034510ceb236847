/*
 * Tracks one expected reply: its runtime type, optional sender, accept predicate, deadline and
 * retry budget. The manager feeds it replies and periodic Validate calls, and it reports
 * IsSuccess, IsExpired, IsDone and ShouldRetry. A retry is a new deadline through InitRetry plus a
 * resend by the manager.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

// ReSharper disable once CheckNamespace
namespace EvveTra.Can.J1939
{
    public class ParameterGroupResponseValidator
    {
        private readonly Func<IParameterGroup, bool> _acceptResponse;
        private DateTime _expireTime;
        public IParameterGroup Request { get; private set; }
        public IParameterGroup Response { get; private set; }
        public Type ExpectedResponseType { get; private set; }
        public TimeSpan Timeout { get; private set; }
        public int? SourceAddress { get; private set; }
        public bool IsExpired { get; private set; }
        public bool IsSuccess { get; private set; }
        /// <summary>
        /// Done means accepted, or expired with no retries left.
        /// </summary>
        public bool IsDone => IsSuccess || (IsExpired && !ShouldRetry);

        public int Retries { get; private set; }
        public int RetryCount { get; private set; }
        /// <summary>
        /// With Retries = 2 the request may be sent three times in all; the third expiry gives
        /// RetryCount 2, which is not below 2.
        /// </summary>
        public bool ShouldRetry => IsExpired && (RetryCount < Retries);

        private readonly object _threadLock = new object();
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<ParameterGroupResponseValidator>();

        public ParameterGroupResponseValidator(IParameterGroup parameterGroupToSend, Type answerType,
            Func<IParameterGroup, bool> acceptResponse,
            int? sourceAddress,
            TimeSpan? timeout = null,
            int retries = 0)
        {
            Request = parameterGroupToSend;
            ExpectedResponseType = answerType;
            _acceptResponse = acceptResponse;
            SourceAddress = sourceAddress;
            Retries = retries;
            // With no timeout given, the deadline is one minute after construction.
            Timeout = timeout ?? TimeSpan.FromMinutes(1);
            _expireTime = SystemTime.Now.Add(Timeout);
        }

        /// <summary>
        /// A later reply replaces an earlier, rejected one; once the validator is done, replies are
        /// ignored.
        /// </summary>
        public void OnResponseReceived(IParameterGroup response)
        {
            if (IsDone)
            {
                return;
            }
            Response = response;
            Validate();
        }

        public void Validate()
        {
            lock (_threadLock)
            {
                if (IsDone)
                {
                    return;
                }
                // A rejected reply stays stored, so every tick re-runs the predicate on it until
                // the deadline passes or another reply arrives.
                if (Response != null)
                {
                    IsSuccess = _acceptResponse(Response);
                    _logger?.LogDebug("Response validated for address {SourceAddress}, IsSuccess {IsSuccess}",
                        SourceAddress, IsSuccess);
                }
                // Expiry is checked after acceptance, so a reply accepted late still counts as a
                // success.
                if (SystemTime.Now > _expireTime)
                {
                    IsExpired = true;
                    _logger?.LogDebug("Validated executed for address {SourceAddress}, IsExpired {IsExpired}",
                        SourceAddress, IsExpired);
                }
            }
        }

        /// <summary>
        /// Takes no lock and leaves RetryCount unchanged, so a validator with retries left still
        /// reports ShouldRetry.
        /// </summary>
        public void Fail()
        {
            if (IsDone)
            {
                return;
            }

            IsSuccess = false;
            IsExpired = true;
        }

        /// <summary>
        /// Runs under the same lock as Validate, so a tick cannot read the old deadline after
        /// IsExpired has been cleared.
        /// </summary>
        public void InitRetry()
        {
            lock (_threadLock)
            {
                _expireTime = SystemTime.Now.Add(Timeout);
                IsExpired = false;
                RetryCount++;
            }
        }

        public override string ToString() => $"ResponseValidatore {SourceAddress}, request: {Request?.GetName() ?? "N/A"}";
    }
}
