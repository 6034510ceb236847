using System;
using System.Collections.Generic;
using EvveTra.Can;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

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

        /// <summary>
        /// A communicator with the given configuration on a new test adapter, started, with the
        /// lists of what it receives and what it discards.
        /// </summary>
        public static (TestAdapter, J1939CanCommunicator, List<IParameterGroup>, List<IMultiPacketCanFrameCollection>) StartCommunicator(J1939CommunicatorConfiguration configuration)
        {
            var adapter = new TestAdapter();
            var communicator = new J1939CanCommunicator(configuration, adapter);
            var received = new List<IParameterGroup>();
            var discarded = new List<IMultiPacketCanFrameCollection>();
            communicator.ParameterGroupReceived += (pg, sourceInfo) => received.Add(pg);
            communicator.ParameterGroupDiscarded += (collection, sourceInfo) => discarded.Add(collection);
            communicator.Start();
            return (adapter, communicator, received, discarded);
        }

        public void Receive(int id, byte[] data, DateTime timestamp)
        {
            FrameReceived?.Invoke(new CanFrame(id, data, true) { Timestamp = timestamp });
        }
    }
}
