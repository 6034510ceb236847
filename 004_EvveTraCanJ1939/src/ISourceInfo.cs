using EvveTra.Can.Messaging;
using System.Collections.Generic;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Describes information about a received message
    /// </summary>
    public interface ISourceInfo
    {
        /// <summary>
        /// Gets the actual can frames used for the transfer. If the transfer method is CM (non rts-cts) only can frames 
        /// used for the transfer of the parameters is accessible.
        /// </summary>
        IEnumerable<CanFrame> CanFrames { get; }
        /// <summary>
        /// Gets the connection method used for the transfer or none if a single frame was transferred.
        /// </summary>
        ConnectionMethod ConnectionMethod { get; }
        /// <summary>
        /// Indicates if errors are present that may indicate a malformed message.
        /// </summary>
        bool HasWarnings { get; }
        /// <summary>
        /// Gets the warnings present if <see cref="HasWarnings"/> is set to true.
        /// </summary>
        IEnumerable<string> Warnings { get; }
    }
}
