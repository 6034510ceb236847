using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch
{
    /// <summary>
    /// Base of the switch status info-field structures. GetData serializes a structure and Populate
    /// reads it back from bytes.
    /// </summary>
    public abstract class StatusValueBase
    {
        public ushort StatusUpdateIdentifier { get; set; }

        /// <summary>
        /// Number of bytes of this info-field structure. Byte Range: 0..(max)
        /// </summary>
        public abstract byte StructSize { get; }

        public abstract SwitchType SwitchType { get; }
        public abstract byte[] GetData();
        public abstract IKeyValueCollection GetSubKeyValues();
        public abstract void Populate(byte[] data);
    }
}
