using System;
using System.Collections.Generic;
using EvveTra.Can;

namespace EvveTra.Tests.Can
{
    /// <summary>
    /// An adapter the test drives itself: it keeps the frames written to it and hands the
    /// communicator the frames the test passes to Receive, with the timestamps the test chose.
    /// </summary>
    internal sealed class TestAdapter : ICanAdapter
    {
        private readonly List<CanFrame> _written = new List<CanFrame>();

        public bool IsOpen { get; private set; }

        public event Action<CanFrame> FrameReceived;
        public event Action<string, Exception> ErrorOccurred { add { } remove { } }

        public void Open() => IsOpen = true;

        public void Close() => IsOpen = false;

        public void Write(CanFrame canFrame)
        {
            lock (_written)
            {
                _written.Add(canFrame);
            }
        }

        public CanFrame[] Written
        {
            get
            {
                lock (_written)
                {
                    return _written.ToArray();
                }
            }
        }

        public void Receive(int id, byte[] data, DateTime timestamp)
        {
            FrameReceived?.Invoke(new CanFrame(id, data, true) { Timestamp = timestamp });
        }
    }
}
