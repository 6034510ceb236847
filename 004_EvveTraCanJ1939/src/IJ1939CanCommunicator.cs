using EvveTra.Can.Messaging;
using EvveTra.Can.J1939.Handlers;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// None means a single frame. Bam and RtsCts are the multi-packet broadcast and
    /// connection-based transfers.
    /// </summary>
    public enum ConnectionMethod
    {
        /// <summary>
        /// Also reported as the connection method of a received single-frame transfer.
        /// </summary>
        None,
        Bam,
        RtsCts,
        /// <summary>
        /// Addressed multi-frame transfer of NMEA 2000 (fast packet).
        /// </summary>
        Destination,
        /// <summary>
        /// A plain CAN frame, like None.
        /// </summary>
        Can
    }

    /// <summary>
    /// Raised for every received CAN frame, whatever transport handler takes it.
    /// </summary>
    public delegate void CanFrameReceivedDelegate(CanFrame canFrame);

    /// <summary>
    /// Raised for frames written to the bus.
    /// </summary>
    public delegate void CanFrameSentDelegate(CanFrame canFrame);

    /// <summary>
    /// Gives the frames collected so far and the source info when a multi-packet transfer is
    /// discarded.
    /// </summary>
    public delegate void ParameterGroupDiscardedDelegate(IMultiPacketCanFrameCollection canFrameCollection, SourceInfo sourceInfo);
    
    /// <summary>
    /// Raised only when a parameter group has been fully received.
    /// </summary>
    public delegate void ParameterGroupReceivedDelegate(IParameterGroup parameterGroup, SourceInfo sourceInfo);

    /// <summary>
    /// Sending and receiving of parameter groups and raw frames. The Write overloads without a
    /// destination or connection method leave those choices to the implementation.
    /// </summary>
    public interface IJ1939CanCommunicator
    {
        /// <summary>
        /// Occurs when a parameter group is discarded.
        /// </summary>
        event ParameterGroupDiscardedDelegate ParameterGroupDiscarded;

        /// <summary>
        /// Occurs when a parameter group is fully received
        /// </summary>
        event ParameterGroupReceivedDelegate ParameterGroupReceived;

        /// <summary>
        /// Occurs when any canframe is received.
        /// </summary>
        event CanFrameReceivedDelegate CanFrameReceived;

        /// <summary>
        /// Occurs when can frame sent.
        /// </summary>
        event CanFrameSentDelegate CanFrameSent;

        /// <summary>
        /// Gets the can adapter.
        /// </summary>
        ICanAdapter CanAdapter { get; }

        /// <summary>
        /// Gets the parameter group factory.
        /// </summary>
        IParameterGroupFactory ParameterGroupFactory { get; }

        /// <summary>
        /// Indicates if the canbus is started.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Writes a parameter group to the canbus
        /// </summary>
        /// <param name="pg">PArameter group to send</param>
        /// <param name="connectionMethod">The connection method</param>
        void Write(IParameterGroup pg, ConnectionMethod connectionMethod);
        /// <summary>
        /// Writes a parameter group to the canbus
        /// </summary>
        /// <param name="pg">PArameter group to send</param>
        /// <param name="connectionMethod">The connection method</param>
        /// <param name="destinationAddress">Custom destinationaddress that takes user created pgn's into account.</param>
        void Write(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod);
        /// <summary>
        /// Writes a parameter group to the canbus
        /// </summary>
        /// <param name="pg">PArameter group to send</param>
        void Write(IParameterGroup pg);
        /// <summary>
        /// Writes a parameter group to the canbus
        /// </summary>
        /// <param name="pg">PArameter group to send</param>
        /// <param name="destinationAddress">Custom destination address that takes user created pgn's into account.</param>
        void Write(IParameterGroup pg, int destinationAddress);
        /// <summary>
        /// Writes the specified can frame.
        /// </summary>
        /// <param name="canFrame">The can frame.</param>
        void Write(CanFrame canFrame);

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
    }
}
