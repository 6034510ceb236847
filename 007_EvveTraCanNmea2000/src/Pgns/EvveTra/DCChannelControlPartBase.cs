using System.Collections.Generic;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Control of one DC channel: the channel number and the number of control bytes that
    /// follow; the subclass reads and writes the control bytes.
    /// </summary>
    public abstract class DCChannelControlPartBase
    {
        private const int HeaderSize = 2;

        public byte ChannelNr { get; set; }

        public int ControlBytesCount { get; set; }

        /// <summary>
        /// The whole part: the header and the control bytes.
        /// </summary>
        public int ControlPartBytesSize => HeaderSize + ControlBytesCount;

        /// <summary>
        /// Reads the header at controlStartIx and returns the index of the first control byte.
        /// </summary>
        public virtual int Populate(byte[] data, int controlStartIx)
        {
            ChannelNr = data[controlStartIx];
            ControlBytesCount = data[controlStartIx + 1];
            return controlStartIx + HeaderSize;
        }

        public virtual IEnumerable<byte> GetData()
        {
            return new[] { ChannelNr, (byte)ControlBytesCount };
        }

        public virtual IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { nameof(ChannelNr), $"{ChannelNr}" },
                { nameof(ControlBytesCount), $"{ControlBytesCount}" }
            };
        }
    }
}
