/*
 * Adapts an IJ1939CanCommunicator to the host interface that transport handlers use. Frame writes
 * and the parameter group factory pass straight through to the communicator. Discarded
 * multi-packet groups go to a callback supplied at construction.
 */
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939.Handlers
{
    internal sealed class CanCommunicatorHandlerHost : IParameterGroupTransportHandlerHost
    {
        private readonly IJ1939CanCommunicator _canCommunicator;
        private readonly Action<IMultiPacketCanFrameCollection, SourceInfo> _onParameterGroupDiscarded;

        internal CanCommunicatorHandlerHost(IJ1939CanCommunicator canCommunicator, Action<IMultiPacketCanFrameCollection, SourceInfo> onParameterGroupDiscarded)
        {
            _canCommunicator = canCommunicator;
            _onParameterGroupDiscarded = onParameterGroupDiscarded;
        }

        public IParameterGroupFactory ParameterGroupFactory => _canCommunicator.ParameterGroupFactory;

        public void OnParameterGroupDiscarded(IMultiPacketCanFrameCollection canFrameCollection, SourceInfo sourceInfo)
        {
            // The callback may be null, in which case a discarded group is dropped without notice.
            _onParameterGroupDiscarded?.Invoke(canFrameCollection, sourceInfo);
        }

        public void Write(CanFrame canFrame)
        {
            _canCommunicator.Write(canFrame);
        }
    }
}
