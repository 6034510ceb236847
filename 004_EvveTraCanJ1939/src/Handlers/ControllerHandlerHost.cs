/*
 * Serves as the single host for the handlers of one J1939 controller. Requests, updates and
 * scheduled actions are passed to delegates the controller supplies, and writes go to its CAN
 * communicator. The current address is read through a delegate on each call, so it follows address
 * changes without this object being rebuilt.
 */
using System;
using System.Collections.Generic;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Handlers
{
    public sealed class ControllerHandlerHost : IHandlerHost, IParameterGroupRequestHandlerHost, IParameterGroupUpdateHandlerHost, IParameterGroupReceivedHandlerHost, IScheduledActionHandlerHost
    {
        private readonly IJ1939CanCommunicator _canCommunicator;
        private readonly Func<byte> _getCurrentAddress;
        private readonly Func<int, IParameterGroup, IEnumerable<IParameterGroup>> _onParameterGroupRequested;
        private readonly Action<IParameterGroup> _onParameterGroupUpdated;
        private readonly Action<ScheduledAction> _onAddScheduleAction;

        public J1939ControllerConfiguration ControllerConfiguration { get; }

        public ControllerHandlerHost(
            J1939ControllerConfiguration controllerConfiguration,
            IJ1939CanCommunicator canCommunicator,
            Func<byte> getCurrentAddress,
            Func<int, IParameterGroup, IEnumerable<IParameterGroup>> onParameterGroupRequested,
            Action<IParameterGroup> onParameterGroupUpdated,
            Action<ScheduledAction> onAddScheduleAction)
        {
            ControllerConfiguration = controllerConfiguration;
            _canCommunicator = canCommunicator;
            _getCurrentAddress = getCurrentAddress;
            _onParameterGroupRequested = onParameterGroupRequested;
            _onParameterGroupUpdated = onParameterGroupUpdated;
            _onAddScheduleAction = onAddScheduleAction;
        }

        public byte GetAddress()
        {
            return _getCurrentAddress();
        }
        
        public IEnumerable<IParameterGroup> OnParameterGroupRequested(int pgn, IParameterGroup requestSource)
        {
            return _onParameterGroupRequested(pgn, requestSource);
        }

        public void Write(IParameterGroup pg, int destinationAddress, ConnectionMethod connectionMethod, int? soureAddress = null)
        {
            // An explicit source address wins. Otherwise the address that is current at the moment
            // of the write is stamped on the group before it is handed on.
            pg.SourceAddress = soureAddress ?? _getCurrentAddress();
            _canCommunicator.Write(pg, destinationAddress, connectionMethod);
        }

        public void Write(IParameterGroup pg)
        {
            // Uses the group's own destination and ConnectionMethod.None, and stamps the current
            // address as the source.
            Write(pg, pg.DestinationAddress, ConnectionMethod.None, null);
        }

        public void OnParameterGroupUpdated(IParameterGroup updatedParameterGroup)
        {
            _onParameterGroupUpdated(updatedParameterGroup);
        }

        public bool IsAddressClaimed()
        {
            // Any current address other than 254 counts as claimed.
            return _getCurrentAddress() != 254;
        }

        public ScheduledAction AddScheduledAction(Action action, DateTime desiredExecutionTime)
        {
            // The action is both passed to the controller's delegate and returned, so the caller
            // keeps a reference to the same object.
            var scheduledAction = new ScheduledAction(action, desiredExecutionTime);
            _onAddScheduleAction(scheduledAction);
            return scheduledAction;
        }

        public void Write(CanFrame canFrame)
        {
            // Raw frames go straight to the communicator, and no source address is stamped on
            // them.
            _canCommunicator.Write(canFrame);
        }
    }
}
