using System;

namespace EvveTra.Can
{
    /// <summary>
    /// A PC interface to a CAN bus. Open connects it to the bus, Close releases it; received
    /// frames arrive on FrameReceived (on the adapter's own thread), and faults that end the
    /// connection, such as the device being unplugged, on ErrorOccurred.
    /// </summary>
    public interface ICanAdapter
    {
        bool IsOpen { get; }

        event Action<CanFrame> FrameReceived;

        /// <summary>
        /// A message for the user and the exception behind it.
        /// </summary>
        event Action<string, Exception> ErrorOccurred;

        void Open();

        void Close();

        void Write(CanFrame canFrame);
    }
}
