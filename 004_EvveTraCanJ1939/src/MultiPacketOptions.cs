namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Options copied onto the connection management transport handler when it is created.
    /// </summary>
    public class MultiPacketOptions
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
