/*
 * Changes the standard unit of a unit, but first rehearses the change on a clone so the real unit
 * is only touched when nothing would break. Execute validates against the clone, then applies the
 * same hardware command to the real unit. The unit, target standard unit and skip flag all come
 * from the shared command object. A failed check ends the run after sending one messenger message,
 * either a direction warning or a confirmation request. When checks pass, connection checking on
 * the real unit is switched off while hardware is set and hidden connections are removed, then
 * switched back on.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.ProjectExplorer;

public class ChangeStandardUnitCommandHandler : Command
{
    private readonly ChangeStandardUnitCommand _command;
    private readonly IMessenger _messenger;

    public ChangeStandardUnitCommandHandler(ChangeStandardUnitCommand command, IMessenger messenger)
    {
        _command = command;
        _messenger = messenger;
    }

    /// <summary>
    /// Validation sends its own messages, so a false result returns quietly with the real unit
    /// untouched.
    /// </summary>
    public override void Execute()
    {
        if (!StandardUnitChangeIsValid())
        {
            return;
        }

        ChangeStandardUnit();
    }

    /// <summary>
    /// The direction check runs before the hidden-signal check, so a direction problem blocks the
    /// change even when SkipHiddenSignalCheck is set.
    /// </summary>
    private bool StandardUnitChangeIsValid()
    {
        // The model clone is wrapped in a new view model, so setting hardware on it leaves the
        // real unit and its channels unchanged.
        var unitClone = new UnitViewModel((Unit)_command.Unit.Model.Clone(), _command.Unit.Project, true);
        unitClone.ToggleConnectionChecking(false);

        // Main-channel setting handling is turned off on every cloned channel before the hardware
        // change is applied to the clone.
        foreach (var channel in unitClone.GetAllChannels())
        {
            channel.ToggleMainChannelSettingChangeHandling(false);
        }

        // The same hardware command is used for the clone and, later, for the real unit, so the
        // checks see what the real change will produce.
        SetUnitHardware(unitClone);

        if (ChannelNodesHaveInvalidDirections(unitClone))
        {
            return false;
        }

        if (!_command.SkipHiddenSignalCheck && SignalsWillBeHidden(unitClone))
        {
            return false;
        }

        return true;
    }

    private bool ChannelNodesHaveInvalidDirections(UnitViewModel unitClone)
    {
        // Channels without a placed node are skipped; only placed nodes whose direction now
        // differs from their channel are reported.
        var channelNodesWithChangedDirections = unitClone.GetAllChannels()
            .Select(c => c.PlacedChannelNode)
            .Where(node => node != null && node.NodeDirectionDiffersFromChannel())
            .ToArray();

        if (channelNodesWithChangedDirections.Any())
        {
            _messenger.Send(new ShowChannelsWithChangedDirectionsWarningMessage(channelNodesWithChangedDirections));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares the real unit's connected signals with the clone's nodes, since the real unit still
    /// holds the connections and the clone holds the new hiding state.
    /// </summary>
    private bool SignalsWillBeHidden(UnitViewModel unitClone)
    {
        Unit? originalUnitWithAddedSignalsToBeRemoved = null;

        if (_command.Unit.UnitNode.Signals
            .WithConnections()
            .HiddenByNode(unitClone.UnitNode.ComponentNode)
            .Any())
        {
            // The whole unit model is sent when any connected signal on the unit node would be
            // hidden by the clone's component node.
            originalUnitWithAddedSignalsToBeRemoved = _command.Unit.Model;
        }

        var channelsWithSignalsToBeRemoved = new List<Channel>();

        foreach (var group in _command.Unit.ChannelGroups)
        {
            foreach (var channel in group.Channels)
            {
                // Channels are matched by group id and number, so a channel absent from the clone
                // returns null and is skipped. For example, group 2 channel 5 with a connected
                // in-signal that the clone's in-node hides is added once, even if out-signals are
                // hidden too.
                var cloneChannel = unitClone.Model.GetChannel(channel.UnitChannelGroup.ChannelGroupId, channel.Number);

                if (cloneChannel != null)
                {
                    var inSignalsToBeRemoved = channel.InChannelNode.Signals
                        .WithConnections()
                        .HiddenByNode(cloneChannel.InChannelNode);

                    var outSignalsToBeRemoved = channel.OutChannelNode.Signals
                        .WithConnections()
                        .HiddenByNode(cloneChannel.OutChannelNode);

                    if (inSignalsToBeRemoved.Any() || outSignalsToBeRemoved.Any())
                    {
                        channelsWithSignalsToBeRemoved.Add(channel.Channel);
                    }
                }
            }
        }

        if (originalUnitWithAddedSignalsToBeRemoved != null || channelsWithSignalsToBeRemoved.Any())
        {
            // The message carries the command itself along with the affected unit model and
            // channels.
            _messenger.Send(new ConfirmRemoveHiddenSignalsMessage(_command, originalUnitWithAddedSignalsToBeRemoved, channelsWithSignalsToBeRemoved));

            return true;
        }

        return false;
    }

    private void ChangeStandardUnit()
    {
        // Checking stays off until hidden-signal connections are removed, and the variant number
        // is recorded only after it is back on.
        _command.Unit.ToggleConnectionChecking(false);

        SetUnitHardware(_command.Unit);
        RemoveConnectionsToHiddenSignals();

        _command.Unit.ToggleConnectionChecking(true);
        SetStandardUnitReference();
    }

    private void SetUnitHardware(UnitViewModel unit)
    {
        ExecuteCommand(new SetUnitHardwareCommandHandler(new SetUnitHardwareCommand
        {
            Unit = unit,
            StandardUnit = _command.StandardUnit
        }));
    }

    private void RemoveConnectionsToHiddenSignals()
    {
        _command.Unit.UnitNode.RemoveConnectionsToHiddenSignals();

        foreach (var channel in _command.Unit.GetAllChannels())
        {
            channel.InChannelNode.RemoveConnectionsToHiddenSignals();
            channel.OutChannelNode.RemoveConnectionsToHiddenSignals();
        }
    }

    private void SetStandardUnitReference()
    {
        _command.Unit.StandardUnitVariantNumber = _command.StandardUnit.VariantNumber;
    }

    /// <summary>
    /// Unit is null when only channel signals would be hidden.
    /// </summary>
    public class ConfirmRemoveHiddenSignalsMessage
    {
        public ConfirmRemoveHiddenSignalsMessage(
            ChangeStandardUnitCommand changeCommand,
            Unit? unit,
            IEnumerable<Channel> channels)
        {
            ChangeCommand = changeCommand;
            Unit = unit;
            Channels = channels;
        }

        public ChangeStandardUnitCommand ChangeCommand { get; set; }

        public Unit? Unit { get; set; }

        public IEnumerable<Channel> Channels { get; set; }
    }

    public class ShowChannelsWithChangedDirectionsWarningMessage
    {
        public ShowChannelsWithChangedDirectionsWarningMessage(ChannelNodeViewModel[] channels)
        {
            Channels = channels;
        }

        public ChannelNodeViewModel[] Channels { get; set; }
    }
}
