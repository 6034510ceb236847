using System;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Infrastructure.Abstractions;
using Microsoft.Extensions.Logging;
using EvveTra.Infrastructure.Logging;

namespace EvveTra.Can.J1939
{
#pragma warning disable RCS1102 // Make class static.
    /// <summary>
    /// Claims a network address, counting down from 251. When a received claim conflicts with its
    /// own, it compares the two NAMEs.
    /// </summary>
    public class J1939AddressClaimer
#pragma warning restore RCS1102 // Make class static.
    {
        readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<J1939AddressClaimer>();

        private J1939ControllerConfiguration _controllerConfiguration;

        public event EventHandler<AddressStateChangedEventArgs> AddressChanged;

        /// <summary>
        /// 0xFE stands for no address.
        /// </summary>
        public bool AddressClaimed => Address != 0xFE;

        public AddressClaimState State { get; private set; }

        public byte Address { get; private set; } = 0xFE;

        /// <summary>
        /// Starts at -1 so the first ClaimAddress wraps round to 251.
        /// </summary>
        int _addressToBeClaimed = -1;
        readonly ControllerHandlerHost _host;
        ScheduledAction _evaluateAddressScheduledAction;

        public J1939AddressClaimer(ControllerHandlerHost host, J1939ControllerConfiguration controllerConfiguration)
        {
            _host = host;
            _controllerConfiguration = controllerConfiguration;
        }


        public void Start()
        {
            // Runs only from the not started state, so repeated calls do not restart a claim in
            // progress.
            if (State != AddressClaimState.AddressClaimNotStarted)
                return;

            ClaimAddress();
            AddDelayedAddressEvaluationCheck();
        }

        public void Stop()
        {
            if (State == AddressClaimState.AddressClaimNotStarted)
                return;

            _addressToBeClaimed = -1;
            Address = 0xFE;
            ChangeState(AddressClaimState.AddressClaimNotStarted);
        }

        public void CheckAddressClaimReceived(IsoAddressClaimPg receivedAddressClaim)
        {
            // Claims for other addresses are ignored, including our own claimed address once the
            // claim has moved on.
            if(receivedAddressClaim.SourceAddress == _addressToBeClaimed)
            {
                var ourAddressClaim = GetIsoAddressClaim((byte)_addressToBeClaimed);
                _logger?.LogInformation($"Conflicting address claim received. Our NAME {ourAddressClaim.GetNAME()}, their NAME {receivedAddressClaim.GetNAME()},  Address to be claimed {_addressToBeClaimed}");
                // A lower or equal NAME wins, so on a tie we give way and move down to the next
                // address.
                if (receivedAddressClaim.GetNAME() <= ourAddressClaim.GetNAME())
                {
                    Address = 0xFE;
                    _logger?.LogInformation($"Address claim battle lost!, Retry with different address");
                    ChangeState(AddressClaimState.AddressClaimInProgress);
                    ClaimAddress();
                    AddDelayedAddressEvaluationCheck();
                }
                else
                {
                    _logger?.LogInformation($"Address claim battle won, wait another 250ms");
                    // Repeats our claim to assert the address and restarts the 250 ms wait before
                    // the address counts as ours.
                    _host.Write(ourAddressClaim, J1939.GlobalAddress, ConnectionMethod.None, _addressToBeClaimed);
                    AddDelayedAddressEvaluationCheck();
                    return;
                }
                
            }
        }
        private void AddDelayedAddressEvaluationCheck()
        {
            // Cancels the pending check so only the latest 250 ms window decides.
            _evaluateAddressScheduledAction?.Cancel();
            _evaluateAddressScheduledAction = _host.AddScheduledAction(EvaluateAddressClaimed, SystemTime.Now.AddMilliseconds(250) );
        }

        /// <summary>
        /// Raises AddressChanged only on a real change; the event carries the Address value at that
        /// moment.
        /// </summary>
        void ChangeState(AddressClaimState newState)
        {
            if(State != newState)
            {
                _logger?.LogDebug($"Address claim changed state to {newState}");
                State = newState;
                AddressChanged?.Invoke(this, new AddressStateChangedEventArgs(State, Address));
            }
        }

        void ClaimAddress()
        {
            ChangeState(AddressClaimState.AddressClaimInProgress);
            // Each attempt tries the next lower address, wrapping from 0 back to 251.
            _addressToBeClaimed--;
            if (_addressToBeClaimed < 0)
                _addressToBeClaimed = 251;

            var ourAddrClaim = GetIsoAddressClaim((byte)_addressToBeClaimed);
            _logger?.LogInformation($"About to claim address {_addressToBeClaimed}");
            _host.Write(ourAddrClaim, J1939.GlobalAddress, ConnectionMethod.None, _addressToBeClaimed);
        }

        void EvaluateAddressClaimed()
        {
            _logger?.LogInformation($"Evaluate address claimed, state: {State}");
            // If no losing conflict changed the state within the window, the address is taken.
            if (State == AddressClaimState.AddressClaimInProgress)
            {
                _logger?.LogInformation($"Address claimed successfully: {_addressToBeClaimed}");
                Address = (byte)_addressToBeClaimed;
                ChangeState(AddressClaimState.AddressClaimDone);
            }
        }

        /// <summary>
        /// Builds a claim message from the current configuration, so later changes to the settings
        /// show up in the next claim.
        /// </summary>
        IsoAddressClaimPg GetIsoAddressClaim(byte addressToClaim) => new IsoAddressClaimPg
        {
            UniqueNumber = _controllerConfiguration.UniqueNumber,
            ManufacturerCode = _controllerConfiguration.ManufacturerCode,
            DeviceInstance = _controllerConfiguration.DeviceInstance,
            DeviceFunction = _controllerConfiguration.DeviceFunction,
            IndustryGroup = _controllerConfiguration.IndustryGroup,
            SystemInstance = _controllerConfiguration.SystemInstance,
            DeviceClass = _controllerConfiguration.DeviceClass,
            SelfConfigurable = _controllerConfiguration.SelfConfigurable,
            SourceAddress = addressToClaim
        };
    }
}
