using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Host for <see cref="IParameterGroupTransportHandler"/>
    /// Provides actions for <see cref="IParameterGroupTransportHandler"/> to interact with host.
    /// </summary>
    public interface IParameterGroupTransportHandlerHost
    {
        /// <summary>
        /// Gets the parameter group factory.
        /// </summary>
        IParameterGroupFactory ParameterGroupFactory { get; }
        /// <summary>
        /// Called when a parameter group is discarded.
        /// </summary>
        /// <param name="canFrameCollection">The can frame collection.</param>
        /// <param name="sourceInfo">Info about the source</param>
        void OnParameterGroupDiscarded(IMultiPacketCanFrameCollection canFrameCollection, SourceInfo sourceInfo);        
        
        /// <summary>
        /// Writes a single frame to the can bus.
        /// </summary>
        /// <param name="canFrame">The can frame.</param>
        void Write(CanFrame canFrame);
    }
}
