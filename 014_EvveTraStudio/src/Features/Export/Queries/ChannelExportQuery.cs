/*
 * Builds a ChannelExport from a ProjectViewModel and places it in Result. It fills the header
 * fields from the supplied checksum, the project file name and the entry assembly version. It then
 * maps each project unit to a Unit with a copied UnitType and channel groups. GetChannelGroups
 * builds one group, from the unit's physical channel group, and GetChannels copies each channel. A
 * channel picks its settings by its placed direction. Collections with nothing in them are left
 * null rather than set to an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.Export.Models;
using EvveTra.Studio.ViewModels;
using ChannelDirection = EvveTra.Studio.Model.ChannelDirection;

namespace EvveTra.Studio.Features.Export.Queries
{
    public class ChannelExportQuery : Query<ChannelExport>
    {
        public ProjectViewModel ProjectVm { get; set; }
        public uint NetlistCheckSum { get; set; }

        public override void Execute()
        {
            var result =  new ChannelExport
            {
                NetlistChecksum = NetlistCheckSum,
                SourceApplicationReference = Path.GetFileName(ProjectVm.Name),
                SourceApplicationVersion = Assembly.GetEntryAssembly()!.GetName().Version!.ToString(4)
            };

            var units = new List<Unit>();

            // Units are exported in the order that ProjectVm.Units enumerates them.
            foreach (var projectUnit in ProjectVm.Units)
            {
                var unit = new Unit
                {
                    Id = projectUnit.Id,
                    Name = projectUnit.Name,
                    Type = new UnitType
                    {
                        Id = projectUnit.UnitType.Id,
                        Name = projectUnit.UnitType.Name
                    }
                };

                var channelGroups = GetChannelGroups(projectUnit);
                if (channelGroups.Any())
                {
                    unit.ChannelGroups = channelGroups;
                }

                units.Add(unit);
            }

            // With no project units, Units stays null instead of holding an empty list.
            if (units.Any())
            {
                result.Units = units;
            }

            Result = result;
        }


        /// <summary>
        /// Returns a list that holds exactly one group, built from the unit's physical channel
        /// group. Its type Id is the well-known physical group Id, and its type Name is the group's
        /// own name.
        /// </summary>
        static List<ChannelGroup> GetChannelGroups(UnitViewModel projectUnit)
        {
            var channelGroups = new List<ChannelGroup>();

            var physicalChannelsGroup = projectUnit.GetPhysicalChannelsGroup();

            var channelGroup = new ChannelGroup
            {
                Type = new ChannelGroupType()
                {
                    Id = ChannelGroupType.WellKnownId.PhysicalChannelGroup,
                    Name = physicalChannelsGroup.Name
                },
                Channels = GetChannels(physicalChannelsGroup)
            };

            channelGroups.Add(channelGroup);

            return channelGroups;
        }

        static List<Channel> GetChannels(UnitViewModel.ChannelGroup channelGroup)
        {
            var result = new List<Channel>();

            // Each project channel gives exactly one exported Channel, in source order, whether or
            // not it has any settings.
            foreach (var projectChannel in channelGroup.Channels)
            {
                Channel channel = new Channel
                {
                    Number = projectChannel.Number,
                    Name = projectChannel.Name
                };

                // Input channels take the In* settings and Output channels take the Out* settings.
                // A channel with any other direction keeps both settings null.
                if (projectChannel.PlacedDirection is ChannelDirection.Input)
                {
                    // Main and sub settings are copied independently, so a channel can end up with
                    // only one of them; a null source leaves that field null.
                    if (projectChannel.InMainChannelSetting is not null)
                    {
                        channel.MainSetting = new Models.MainSetting
                        {
                            Id = projectChannel.InMainChannelSetting.Id,
                            Name = projectChannel.InMainChannelSetting.Name
                        };
                    }

                    if (projectChannel.InChannelSetting is not null)
                    {
                        channel.SubSetting = new Models.SubSetting
                        {
                            Id = projectChannel.InChannelSetting.Id,
                            Name = projectChannel.InChannelSetting.Name
                        };
                    }

                }

                if (projectChannel.PlacedDirection is ChannelDirection.Output)
                {
                    if (projectChannel.OutMainChannelSetting is not null)
                    {
                        channel.MainSetting = new Models.MainSetting
                        {
                            Id = projectChannel.OutMainChannelSetting.Id,
                            Name = projectChannel.OutMainChannelSetting.Name
                        };
                    }

                    if (projectChannel.OutChannelSetting is not null)
                    {
                        channel.SubSetting = new Models.SubSetting
                        {
                            Id = projectChannel.OutChannelSetting.Id,
                            Name = projectChannel.OutChannelSetting.Name
                        };
                    }
                }

                result.Add(channel);

            }

            return result;
        }

    }
}
