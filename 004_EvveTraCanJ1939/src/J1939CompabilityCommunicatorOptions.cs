namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Options for the compatibility setup, copied onto the multi packet handler options.
    /// </summary>
    public class J1939CompabilityCommunicatorOptions
    {
        /// <summary>
        /// Indicates that the communicator isn't reacting to connection management messages.
        /// </summary>
        public bool SilentMode { get; set; }

        /// <summary>
        /// Indicates that BAM or RTS connection parameter groups are passed to other handlers too. By default only assembled and valid pgs are handled further.
        /// </summary>
        public bool PropagateConnectionParameterGroups { get; set; }
    }
}
