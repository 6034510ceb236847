using System;
namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Carries the claim state and address at the moment the state changed.
    /// </summary>
    public class AddressStateChangedEventArgs : EventArgs
    {
        public AddressClaimState State { get; private set; }

        public byte Address { get; private set; }

        public AddressStateChangedEventArgs(AddressClaimState state, byte address)
        {
            State = state;
            Address = address;
        }
    }
}
