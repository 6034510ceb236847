using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class SetUnitHardwareCommand
    {
        public UnitViewModel Unit { get; set; } = null!;
        public StandardUnit StandardUnit { get; set; } = null!;
    }

    /// <summary>
    /// Gives the unit and its channels the hardware of the standard unit: each hardware type is
    /// supported as it is on the standard unit (channels matched by channel group and number).
    /// Hardware types that the standard unit excludes from matching keep the unit's own choice,
    /// and so do channels or types the standard unit does not have.
    /// </summary>
    public class SetUnitHardwareCommandHandler : Command
    {
        private readonly SetUnitHardwareCommand _command;

        public SetUnitHardwareCommandHandler(SetUnitHardwareCommand command)
        {
            _command = command;
        }

        public override void Execute()
        {
            var standardUnit = _command.StandardUnit;

            foreach (var support in _command.Unit.HardwareSupport)
            {
                var excluded = standardUnit.HardwareMatchSettings.Any(x => x.HardwareTypeId == (long)(ulong)support.HardwareTypeId && x.ExcludeInMatch);
                var standardSupport = standardUnit.Unit.HardwareSupport.SingleOrDefault(x => x.HardwareType.Id == support.HardwareTypeId);
                if (!excluded && standardSupport != null)
                {
                    support.IsSupported = standardSupport.IsSupported;
                }
            }

            var standardChannels = standardUnit.Unit.UnitChannelGroups.SelectMany(g => g.Channels).ToArray();
            foreach (var channel in _command.Unit.ChannelGroups.SelectMany(g => g.Channels))
            {
                var standardChannel = standardChannels.SingleOrDefault(c =>
                    c.UnitChannelGroup.ChannelGroupId == channel.UnitChannelGroup.ChannelGroupId && c.Number == channel.Number);
                if (standardChannel == null)
                {
                    continue;
                }

                foreach (var support in channel.HardwareSupport)
                {
                    var standardSupport = standardChannel.HardwareSupport.SingleOrDefault(x => x.HardwareType.Id == support.HardwareTypeId);
                    if (standardSupport != null)
                    {
                        support.IsSupported = standardSupport.IsSupported;
                    }
                }
            }
        }
    }
}
