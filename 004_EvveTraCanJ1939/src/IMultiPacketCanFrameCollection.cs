using EvveTra.Can.Messaging;
using System.Collections.Generic;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Holds can frames used for communicating a multi-package can frame.
    /// </summary>
    public interface IMultiPacketCanFrameCollection
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        IIdentifier Id { get; }
        /// <summary>
        /// Gets the can frames used for communicating the data.
        /// </summary>
        IEnumerable<CanFrame> CanFrames { get; }
        /// <summary>
        /// Gets the aggregated data of all can frames.
        /// </summary>
        IEnumerable<byte> Data { get; }
    }
}
