namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Progress of the controller's address claim. It only moves forward: not started, in progress,
    /// done.
    /// </summary>
    public enum AddressClaimState
    {
        /// <summary>
        /// Address claim not started
        /// </summary>
        AddressClaimNotStarted,

        /// <summary>
        /// Address claim in progress
        /// </summary>
        AddressClaimInProgress,

        /// <summary>
        /// Address claim done
        /// </summary>
        AddressClaimDone
    }
}
