namespace EvveTra.Can.Messaging
{
    /// <summary>
    /// Defines the possible priority of a message
    /// </summary>
    public enum Priority : byte
    {
        Priority0 = 0x0,
        Priority1 = 0x1,
        Priority2 = 0x2,
        Priority3 = 0x3,
        Priority4 = 0x4,
        Priority5 = 0x5,
        /// <summary>
        /// Default used by GenericPgn.
        /// </summary>
        Priority6 = 0x6,
        Priority7 = 0x7
    }
}
