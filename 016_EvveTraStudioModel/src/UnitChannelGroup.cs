/*
 * Holds one unit's instance of a channel group: the group definition, its id, the owning unit and
 * its channels. New groups are filled with default channels. FromXml and GetPhysicalChannelsGroup
 * then replace those with channels parsed from XML. Clone copies the channels while the group
 * definition and unit stay shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using EvveTra.Studio.Model.Resources;
using EvveTra.Studio.Core;

namespace EvveTra.Studio.Model
{
    public class UnitChannelGroup : ICloneable
    {
        public UnitChannelGroup(ChannelGroup channelGroup, Unit unit)
        {
            ChannelGroup = channelGroup;
            Unit = unit;

            ChannelGroupId = channelGroup.Id;
            Channels = new List<Channel>();

            CreateDefaultChannels(channelGroup);
        }

        public ChannelGroup ChannelGroup { get; set; }

        public Guid ChannelGroupId { get; set; }

        public List<Channel> Channels { get; set; }

        public Unit Unit { get; set; }

        /// <summary>
        /// Adds NumberOfChannels channels numbered from 1, each named with the resource default
        /// name plus its number; a group of 3 gives channels 1, 2 and 3.
        /// </summary>
        private void CreateDefaultChannels(ChannelGroup channelGroup)
        {
            for (int i = 1; i <= channelGroup.NumberOfChannels; i++)
            {
                Channels.Add(new Channel($"{GeneralRes.NewChannelDefaultName} {i}", i, this));
            }
        }

        public XElement ToXml()
        {
            return new XElement("unitChannelGroup", new XAttribute("channelGroupId", ChannelGroupId),
                                                         Channels.Select(c => c.ToXml()));
        }

        public static UnitChannelGroup FromXml(XElement xmlUnitChannelGroup, Unit unit)
        {
            // The Guid constructor throws on a malformed id, and a missing attribute or a group id
            // absent from the unit's type also throws.
            var channelGroupId = new Guid(xmlUnitChannelGroup.GetAttributeValue<string>("channelGroupId").ThrowIfNull());
            var channelGroup = unit.UnitType.ChannelGroups.SingleOrDefault(x => x.Id == channelGroupId).ThrowIfNull("Could not find channel group with id " + channelGroupId);

            var result = new UnitChannelGroup(channelGroup, unit)
            {
                ChannelGroupId = channelGroupId,
                ChannelGroup = channelGroup,
                Unit = unit
            };
            // Replaces the default channels made by the constructor, so the stored list matches
            // the XML exactly, even when there are no channel elements.
            var channels = xmlUnitChannelGroup.Elements("channel").Select(c => Channel.FromXml(c, result));
            result.Channels = channels.ToList();
            return result;
        }

        public static UnitChannelGroup GetPhysicalChannelsGroup(IEnumerable<XElement> channelElements, Unit unit)
        {
            // Uses the unit type's physical-channels group definition, with no group id read from
            // the XML.
            var channelGroup = unit.UnitType.GetPhysicalChannelsGroup();
            var unitChannelGroup = new UnitChannelGroup(channelGroup, unit);
            unitChannelGroup.Channels = channelElements.Select(xml => Channel.FromXml(xml, unitChannelGroup)).ToList();
            return unitChannelGroup;
        }

        public object Clone()
        {
            // The copy keeps the same ChannelGroup and Unit; Unit.Clone re-points Unit afterwards.
            var clone = (UnitChannelGroup)MemberwiseClone();
            clone.Channels = Channels.Select(c =>
            {
                Channel clonedChannel = (Channel)c.Clone();
                clonedChannel.UnitChannelGroup = clone;
                return clonedChannel;
            }).ToList();

            return clone;
        }
    }
}
