namespace EvveTra.Can.J1939
{
    /// <summary>
    /// J1939 constants. Code inside EvveTra.Can.J1939 that means the namespace must not write
    /// "J1939." in front of a type, since the name then binds to this class.
    /// </summary>
    public static class J1939
    {
        /// <summary>
        /// The destination address of a message to every node.
        /// </summary>
        public const byte GlobalAddress = 0xFF;
    }
}
