/*
 * Groups channel settings under one id and name, read from and written to a mainChannelSetting
 * element. Each child setting holds a back-reference to its parent, and both FromXml and Clone set
 * it to the owning instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model {
    public class MainChannelSetting : ICloneable {        
        public uint Id { get; set; }
        public string Name { get; set; }
        public ObservableCollection<ChannelSetting> ChannelSettings { get; set; }

        public MainChannelSetting() {
            ChannelSettings = new ObservableCollection<ChannelSetting>();
        }

        public static MainChannelSetting FromXml(XElement xml, ChannelInfo channelInfo) {
            var mainChannelSetting = new MainChannelSetting
            {
                Id = xml.GetAttributeValue<uint>("id", false),
                Name = xml.GetAttributeValue<string>("name", false)
            };
            // The parent object exists before the children are parsed, so each
            // ChannelSetting.FromXml can receive it. A missing channelSettings element throws
            // through ThrowIfNull instead of failing later with a null reference.
            mainChannelSetting.ChannelSettings = new ObservableCollection<ChannelSetting>(xml.Element("channelSettings").ThrowIfNull(
                    $"Expected object to not be null.").Elements("channelSetting")
                    .Select(x => ChannelSetting.FromXml(x, channelInfo, mainChannelSetting)));
            return mainChannelSetting;
        }

        public XElement ToXml()
        {
            return new XElement("mainChannelSetting",
                new XAttribute("id", Id),
                new XAttribute("name", Name),
                new XElement("channelSettings", ChannelSettings.Select(cs => cs.ToXml())));
        }

        public object Clone() {
            // MemberwiseClone copies Id and Name but would leave the collection shared, so the
            // collection is replaced with cloned settings whose parent is the clone.
            var clone = (MainChannelSetting) MemberwiseClone();
            clone.ChannelSettings = new ObservableCollection<ChannelSetting>(ChannelSettings.Select(cs =>
            {
                var clonedChannelSetting = (ChannelSetting) cs.Clone();
                clonedChannelSetting.MainChannelSetting = clone;
                return clonedChannelSetting;
            }));
            return clone;
        }
    }
}
