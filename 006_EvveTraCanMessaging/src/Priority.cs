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
        Priority7 = 0x7,

        // Names the parameter groups use for their default priority (0 is the highest).
        Control2 = Priority2,
        InformationRequestWithAck = Priority2,
        MeasurementOrCommand = Priority2,
        Three = Priority3,
        Third = Priority3,
        Normal3 = Priority3,
        Other3 = Priority3,
        OtherControlMessage = Priority3,
        BinaryStatusMessage = Priority3,
        Network = Priority5,
        Default = Priority6,
        Six = Priority6,
        Sixth = Priority6,
        Normal6 = Priority6,
        Lower = Priority6,
        Control6 = Priority6,
        OverrideControl = Priority6,
        DefaultProprietary = Priority6,
        InformationalProprietaryOrDefault = Priority6,
        OtherData = Priority6,
        Lowest = Priority7
    }
}
