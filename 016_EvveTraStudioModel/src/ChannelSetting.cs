/*
 * One setting within a main channel setting, with a name, a visibility expression and an optional
 * group id. It reads and writes XML and links to its group by id when loaded.
 */
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Model
{
    public class ChannelSetting : ObservableObject, System.ICloneable
    {
        private System.Guid? _channelSettingGroupId;

        public uint Id { get; set; }
        public string Name { get; set; }
        public string VisibilityExpression { get; set; }

        public System.Guid? ChannelSettingGroupId
        {
            get => _channelSettingGroupId;
            set => Set(nameof(ChannelSettingGroupId), ref _channelSettingGroupId, value);
        }

        public ChannelSettingGroup ChannelSettingGroup { get; set; }
        public MainChannelSetting MainChannelSetting { get; set; }

        public ChannelSetting(MainChannelSetting mainChannelSetting)
        {
            MainChannelSetting = mainChannelSetting;
            Name = string.Empty;
            VisibilityExpression = string.Empty;
        }

        public static ChannelSetting FromXml(XElement xml, ChannelInfo channelInfo, MainChannelSetting mainChannelSetting)
        {
            var setting = new ChannelSetting(mainChannelSetting)
            {
                Id = xml.GetAttributeValue<uint>("id"),
                Name = xml.GetAttributeValue<string>("name"),
                VisibilityExpression = GetVisibilityExpressionFromXml(xml),
                ChannelSettingGroupId = xml.GetAttributeValue<System.Guid?>("channelSettingGroupId", true)
            };

            // When ChannelSettingGroupId is null no group's Guid equals it, so ChannelSettingGroup
            // stays null; SingleOrDefault throws if two groups share the id.
            setting.ChannelSettingGroup =
                channelInfo.ChannelSettingGroups.SingleOrDefault(g => g.Id == setting.ChannelSettingGroupId);

            return setting;
        }

        /// <summary>
        /// A requiredHardwareTypes child takes priority over the visibilityExpression attribute,
        /// which is read with an empty-string default.
        /// </summary>
        private static string GetVisibilityExpressionFromXml(XElement xml)
        {
            if (xml.Element("requiredHardwareTypes") != null)
                return GetVisibilityExpressionFromHardwareTypes(xml.Element("requiredHardwareTypes"));

            return xml.GetAttributeValue("visibilityExpression", string.Empty);
        }

        /// <summary>
        /// Turns hardware type ids into an and-expression: ids 2 and 7 give "hw2&amp;&amp;hw7", and
        /// an empty list gives "TRUE".
        /// </summary>
        private static string GetVisibilityExpressionFromHardwareTypes(XElement xml)
        {
            var hardwareTypes = xml.Elements("hardwareType")
                .Select(x => x.GetAttributeValue<uint>("id"))
                .ToArray();

            if (!hardwareTypes.Any())
                return "TRUE";

            return string.Join("&&", hardwareTypes.Select(id => $"hw{id}").ToArray());
        }

        public XElement ToXml()
        {
            // The expression is always written as an attribute, so a setting loaded from
            // requiredHardwareTypes is saved in expression form. A null group id is written as an
            // empty string.
            return new XElement("channelSetting",
                new XAttribute("id", this.Id),
                new XAttribute("name", this.Name),
                new XAttribute("visibilityExpression", this.VisibilityExpression),
                new XAttribute("channelSettingGroupId", (object)ChannelSettingGroupId ?? "")
                );
        }

        /// <summary>
        /// Shallow copy: the clone shares the MainChannelSetting and ChannelSettingGroup
        /// references.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
