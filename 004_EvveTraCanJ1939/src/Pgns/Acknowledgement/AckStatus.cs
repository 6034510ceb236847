using System;

namespace EvveTra.Can.J1939.Pgns.Acknowledgement
{
    /// <summary>
    /// Enum representation of the acknowledgement status.
    /// </summary>
    public enum AckStatus : byte
    {
        /// <summary>
        /// PgnSupportedPositiveAck
        /// </summary>
        PositiveAck = 0b_0000_0000,
        /// <summary>
        /// PgnSupportedNegativeAck
        /// </summary>
        NegativeAck = 0b_0000_0001,
        /// <summary>
        /// PgnSupportedButAccessDenied
        /// </summary>
        PgnSupportedButAccessDenied = 0b_0000_0010
    }
}
