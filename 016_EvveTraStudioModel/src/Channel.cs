/*
 * Models one numbered channel of a unit's channel group: optional in and out settings chosen from
 * the group's lists, a support flag per hardware type of the group, and an input and an output
 * ChannelNode pointing back to it. Direction and PhysicalChannelIdentifier are computed on each
 * read from the current settings and the group. FromXml resolves setting ids against the given
 * group, choosing main settings first because each channel setting is looked up inside its main
 * setting, and ToXml writes the ids back. Clone copies the channel while giving it its own nodes
 * and support entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Studio.Core;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public class Channel : ICloneable
    {
        #region Properties
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public int Number { get; set; }

        public UnitChannelGroup UnitChannelGroup { get; set; }

        /// <summary>
        /// Recomputed on each read, so it follows changes to Number, the unit id and the group's
        /// channel count.
        /// </summary>
        public uint PhysicalChannelIdentifier => GetPhysicalChannelIdentifier();

        public List<HardwareTypeSupport> HardwareSupport { get; set; }

        public MainChannelSetting InMainChannelSetting { get; set; }

        public ChannelSetting InChannelSetting { get; set; }

        public bool IsInChannel => InMainChannelSetting != null && InChannelSetting != null;

        public MainChannelSetting OutMainChannelSetting { get; set; }

        public ChannelSetting OutChannelSetting { get; set; }

        public bool IsOutChannel => OutMainChannelSetting != null && OutChannelSetting != null;

        public ChannelDirection Direction => GetDirection();

        public ChannelNode InChannelNode { get; private set; }

        public ChannelNode OutChannelNode { get; private set; }
        #endregion

        /// <summary>
        /// Each new channel, including one built by FromXml, gets a fresh Guid; HardwareSupport
        /// starts with one entry per hardware type of the group's ChannelGroup.
        /// </summary>
        public Channel(string name, int number, UnitChannelGroup unitChannelGroup)
        {
            Guid = Guid.NewGuid();
            Name = name;
            Number = number;
            UnitChannelGroup = unitChannelGroup;
            HardwareSupport =
                    unitChannelGroup.ChannelGroup.HardwareTypes.Select(ht => new HardwareTypeSupport(ht)).ToList();

            InChannelNode = new ChannelNode(this, ChannelDirection.Input);
            OutChannelNode = new ChannelNode(this, ChannelDirection.Output);
        }

        private ChannelDirection GetDirection()
        {
            // When neither in nor out settings are set, the result also falls to Output, since
            // only IsInChannel is checked in the last step.
            if (IsInChannel && IsOutChannel)
            {
                return ChannelDirection.Both;
            }
            return !IsInChannel ? ChannelDirection.Output : ChannelDirection.Input;
        }

        private uint GetPhysicalChannelIdentifier()
        {
            // The unit id is shifted above the channel bits, 8 bits wide when the group has at
            // most 255 channels and 16 otherwise, and Number is reduced by one: unit 3, channel 5
            // in a 16-channel group gives (3 << 8) | 4 = 772, while channel 300 of a 400-channel
            // group gives (3 << 16) | 299 = 196907.
            return (uint)(UnitChannelGroup.Channels.Count <= 0xFF ?
                          (UnitChannelGroup.Unit.Id << 8) | (Number - 1) :
                          (UnitChannelGroup.Unit.Id << 16) | (Number - 1));
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so the clone shares Guid, UnitChannelGroup and
            // the setting objects with this channel.
            Channel channel = (Channel)MemberwiseClone();

            if (InChannelNode != null)
            {
                channel.InChannelNode = (ChannelNode)InChannelNode.Clone();
                // Re-pointing the cloned node keeps it from referring back to the original
                // channel.
                channel.InChannelNode.Channel = channel;
            }

            if (OutChannelNode != null)
            {
                channel.OutChannelNode = (ChannelNode)OutChannelNode.Clone();
                channel.OutChannelNode.Channel = channel;
            }

            // A new list of cloned entries lets the clone's support flags change without affecting
            // this channel.
            channel.HardwareSupport = HardwareSupport.Select(hs => (HardwareTypeSupport)hs.Clone()).ToList();

            return channel;
        }

        public static Channel FromXml(XElement xml, UnitChannelGroup unitChannelGroup)
        {
            // Main settings are resolved first because ParseInChannelSetting and
            // ParseOutChannelSetting search inside them.
            MainChannelSetting inMainChannelSetting = ParseInMainChannelSetting(xml, unitChannelGroup);
            MainChannelSetting outMainChannelSetting = ParseOutMainChannelSetting(xml, unitChannelGroup);

            // The direction attribute written by ToXml is not read here, since Direction follows
            // from the settings, and the parsed HardwareSupport replaces the list the constructor
            // built.
            Channel c = new Channel(xml.GetAttributeValue<string>("name"),
                        xml.GetAttributeValue<int>("number"),
                        unitChannelGroup)
                        {
                                InMainChannelSetting = inMainChannelSetting,
                                InChannelSetting = ParseInChannelSetting(xml, inMainChannelSetting),
                                OutMainChannelSetting = outMainChannelSetting,
                                OutChannelSetting = ParseOutChannelSetting(xml, outMainChannelSetting),
                                HardwareSupport = ParseHardwareTypeSupport(xml, unitChannelGroup)
                        };

            return c;
        }

        private static List<HardwareTypeSupport> ParseHardwareTypeSupport(XElement xml,
                                                                          UnitChannelGroup unitChannelGroup)
        {
            // Entries count as equal when their hardware type ids match, which lets Union below
            // drop duplicates by id.
            var comparer = new GenericComparer<HardwareTypeSupport>(
                    (x, y) => x.HardwareType.Id == y.HardwareType.Id,
                    x => x.HardwareType.Id.GetHashCode());

            // Pairs each group hardware type with each hardwareType element and keeps pairs whose
            // ids match, so elements for types outside the group are dropped; the hardwareSupport
            // element has to exist when the group has any hardware types, because Elements is
            // called on it once per group hardware type.
            List<HardwareTypeSupport> enabledSupports =
                    unitChannelGroup.ChannelGroup.HardwareTypes
                                    .SelectMany(uht => xml.Element("hardwareSupport").Elements("hardwareType"),
                                                (uht, ht) => new { uht, ht })
                                    .Select(a => new { a, htid = a.ht.GetAttributeValue<uint>("id") })
                                    .Select(a => new { a, isSupported = a.a.ht.GetAttributeValue<bool>("isSupported") })
                                    .Where(a => a.a.a.uht.Id == a.a.htid)
                                    .Select(a => new HardwareTypeSupport(a.a.a.uht) { IsSupported = a.isSupported })
                                    .ToList();

            List<HardwareTypeSupport> allSupports =
                    unitChannelGroup.ChannelGroup.HardwareTypes.Select(uht => new HardwareTypeSupport(uht)
                                                                              {
                                                                                      IsSupported = false
                                                                              })
                                    .ToList();

            // Union keeps the parsed entries first and adds only types missing from them, with
            // IsSupported false: group types 1, 2, 3 with only 2 listed as supported give 2
            // (true), 1 (false), 3 (false). A repeated id in the XML is kept once.
            List<HardwareTypeSupport> hardwareSupport =
                    enabledSupports.Union(allSupports, comparer).ToList();

            return hardwareSupport;
        }

        private static ChannelSetting ParseOutChannelSetting(XElement xml, MainChannelSetting outMainChannelSetting)
        {
            uint? outChannelSettingId = xml.GetAttributeValue<uint?>("outChannelSettingId");

            // Single throws when no setting, or more than one setting, of the given main setting
            // has the id.
            return outChannelSettingId != null
                           ? outMainChannelSetting.ChannelSettings.Single(x => x.Id == outChannelSettingId.Value)
                           : null;
        }

        private static MainChannelSetting ParseOutMainChannelSetting(XElement xml, UnitChannelGroup unitChannelGroup)
        {
            uint? outMainChannelSettingId = xml.GetAttributeValue<uint?>("outMainChannelSettingId");

            // Single throws unless exactly one main setting of the group's out channel has the id.
            return outMainChannelSettingId != null
                           ? unitChannelGroup.ChannelGroup.OutChannel.MainChannelSettings.Single(
                                   x => x.Id == outMainChannelSettingId.Value)
                           : null;
        }

        private static ChannelSetting ParseInChannelSetting(XElement xml, MainChannelSetting inMainChannelSetting)
        {
            uint? inChannelSettingId = xml.GetAttributeValue<uint?>("inChannelSettingId");

            return inChannelSettingId != null
                           ? inMainChannelSetting.ChannelSettings.Single(x => x.Id == inChannelSettingId.Value)
                           : null;
        }

        private static MainChannelSetting ParseInMainChannelSetting(XElement xml, UnitChannelGroup unitChannelGroup)
        {
            uint? inMainChannelSettingId = xml.GetAttributeValue<uint?>("inMainChannelSettingId");

            // SingleOrDefault returns null for an id that none of the in main settings has,
            // instead of throwing.
            return inMainChannelSettingId != null
                           ? unitChannelGroup.ChannelGroup.InChannel.MainChannelSettings.SingleOrDefault(
                                   x => x.Id == inMainChannelSettingId.Value)
                           : null;
        }

        public XElement ToXml()
        {
            // Setting ids use the invariant culture, a missing setting is written as an empty
            // attribute, and Direction is written as its enum name.
            XElement xml = new XElement("channel",
                                        new XAttribute("number", Number),
                                        new XAttribute("name", Name),
                                        new XAttribute("direction", Direction),
                                        new XAttribute("inMainChannelSettingId",
                                                       InMainChannelSetting != null
                                                               ? InMainChannelSetting.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                               : string.Empty),
                                        new XAttribute("inChannelSettingId",
                                                       InChannelSetting != null
                                                               ? InChannelSetting.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                               : string.Empty),
                                        new XAttribute("outMainChannelSettingId",
                                                       OutMainChannelSetting != null
                                                               ? OutMainChannelSetting.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                               : string.Empty),
                                        new XAttribute("outChannelSettingId",
                                                       OutChannelSetting != null
                                                               ? OutChannelSetting.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                                               : string.Empty),
                                        new XElement("hardwareSupport",
                                                     HardwareSupport.Select(hs => hs.ToXml())));
            return xml;
        }

        public static class ExpressionIdentifiers
        {
            public const string ChannelNumber = "channelnr";
        }
    }
}
