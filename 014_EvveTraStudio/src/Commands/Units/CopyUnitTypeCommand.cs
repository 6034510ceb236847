/*
 * Builds a copy of a unit type under a "copy of" name, with a fresh binary file info and new
 * identities. Signal, channel setting group and group name Guids are replaced, and components get
 * ids above every id already in the firmware. The copy is returned as a new view model on the same
 * firmware; this command does not add it to the firmware.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ResCommon = EvveTra.Studio.ViewModels.Resources.CommonRes;

namespace EvveTra.Studio.Commands.Units
{
    public class CopyUnitTypeCommand : Command<UnitTypeViewModel>
    {
        /// <summary>
        /// Must be set before Execute; its Model, Name and Firmware are read.
        /// </summary>
        public UnitTypeViewModel SourceUnitTypeVm;

        public override void Execute()
        {
            Result = CopyUnitType();
        }

        private UnitTypeViewModel CopyUnitType()
        {
            var unitTypeCopy = (UnitType)SourceUnitTypeVm.Model.Clone();
            unitTypeCopy.Name = string.Format(ResCommon.CopyOf, SourceUnitTypeVm.Name);
            unitTypeCopy.Id = 0;
            unitTypeCopy.BinaryFileInfo = new BinaryFileInfo();

            // Union yields a signal present in both lists once, so each signal gets a single new
            // Guid.
            var signals = unitTypeCopy.UnitComponent.InputSignals.Union(unitTypeCopy.UnitComponent.OutputSignals);
            foreach (var signal in signals)
            {
                signal.Guid = Guid.NewGuid();
            }

            var channelGroups = unitTypeCopy.ChannelGroups.ToList();
            // A channel shared by several groups appears once here, so it receives one new
            // component id.
            var channels = channelGroups.Select(g => g.InChannel).Union(channelGroups.Select(g => g.OutChannel));

            // The copied ids equal the source's ids, which are already in the firmware. Counting
            // up from the maximum therefore avoids every existing id. If the maximum is 41, the
            // unit component gets 42 and the channel components get 43, 44 and so on.
            var lastComponentId = GetLastComponentId(SourceUnitTypeVm.Firmware.firmware);
            unitTypeCopy.UnitComponent.Id = ++lastComponentId;
            foreach (var channel in channels)
            {
                channel.Component.Id = ++lastComponentId;

                foreach (var sg in channel.ChannelSettingGroups)
                {
                    var newSgGuid = Guid.NewGuid();

                    // The query is lazy and filters on sg.Id. It must be enumerated while sg.Id
                    // still holds the old value, which is why the group's Id is replaced only
                    // after the settings loop. The query can yield a setting more than once;
                    // reassigning the same Guid changes nothing.
                    var settings = channel.MainChannelSettings.SelectMany(mc => mc.ChannelSettings)
                                                              .SelectMany(m => m.MainChannelSetting.ChannelSettings)
                                                              .Where(s => s.ChannelSettingGroupId == sg.Id);

                    foreach (var setting in settings)
                    {
                        setting.ChannelSettingGroupId = newSgGuid;
                    }

                    sg.Id = newSgGuid;

                    foreach (var name in sg.Names)
                    {
                        name.Id = Guid.NewGuid();
                    }
                }
            }

            return new UnitTypeViewModel(unitTypeCopy, SourceUnitTypeVm.Firmware);
        }

        /// <summary>
        /// Returns the largest id among the firmware's components and the channel and unit
        /// components of its unit types, or 0 when none exist.
        /// </summary>
        public uint GetLastComponentId(Firmware firmware)
        {
            var componentIds = new List<uint>();
            componentIds.AddRange(firmware.Components.Select(c => c.Id));

            if (firmware.UnitTypes.Any())
            {
                componentIds.AddRange(firmware.UnitTypes.SelectMany(ut => ut.ChannelGroups)
                                                         .Select(cg => cg.InChannel.Component.Id));

                componentIds.AddRange(firmware.UnitTypes.SelectMany(ut => ut.ChannelGroups)
                                                         .Select(cg => cg.OutChannel.Component.Id));

                componentIds.AddRange(firmware.UnitTypes.Select(ut => ut.UnitComponent.Id));
            }

            return !componentIds.Any() ? 0 : componentIds.Max();
        }
    }
}
