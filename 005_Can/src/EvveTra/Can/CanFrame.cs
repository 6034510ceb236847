using System;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can
{
    /// <summary>
    /// One CAN frame: the identifier, the data bytes and whether the identifier is 29 bits
    /// (extended) or 11 bits. The adapter that receives a frame sets its Timestamp.
    /// </summary>
    public class CanFrame
    {
        public int Id { get; }

        public byte[] Data { get; }

        /// <summary>
        /// The number of data bytes.
        /// </summary>
        public int Dlc => Data.Length;

        public bool IsExtended { get; }

        /// <summary>
        /// When the frame was received (wall clock); left at default for frames built to be sent.
        /// </summary>
        public DateTime Timestamp { get; set; }

        public CanFrame(int id, byte[] data, bool isExtended)
        {
            Id = id;
            Data = data ?? new byte[0];
            IsExtended = isExtended;
        }

        public override string ToString()
        {
            return $"{(IsExtended ? Id.ToString("X8") : Id.ToString("X3"))} [{Dlc}] {Data.ByteArrayToHexString()}";
        }
    }
}
