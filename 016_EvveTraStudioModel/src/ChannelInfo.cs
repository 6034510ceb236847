/*
 * Holds one channel's definition: its component, its main channel settings and the groups those
 * settings may be assigned to. It also reads and writes that definition as XML and makes deep
 * clones. FromXml creates the instance first and passes it as owner to each group and main-setting
 * parser. Clone rewires cloned groups to the new owner. Groups keep listeners on this object, so
 * MainChannelSettings raises a change notification whenever the collection is replaced.
 */
using EvveTra.Infrastructure.Exceptions;
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Xml.Linq;

namespace EvveTra.Studio.Model
{
    public class ChannelInfo : ObservableObject, ICloneable
    {
        private System.Collections.ObjectModel.ObservableCollection<MainChannelSetting> _mainChannelSettings;

        public ComponentInfo Component { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<MainChannelSetting> MainChannelSettings
        {
            get => _mainChannelSettings;
            // Set raises PropertyChanged for MainChannelSettings, which ChannelSettingGroup uses
            // to re-attach its listeners to the new collection.
            set => Set(nameof(MainChannelSettings), ref _mainChannelSettings, value);
        }

        public System.Collections.ObjectModel.ObservableCollection<ChannelSettingGroup> ChannelSettingGroups { get; set; }

        public ChannelInfo()
        {
            MainChannelSettings = new System.Collections.ObjectModel.ObservableCollection<MainChannelSetting>();
            ChannelSettingGroups = new System.Collections.ObjectModel.ObservableCollection<ChannelSettingGroup>();
        }

        public static ChannelInfo FromXml(XElement xml)
        {
            var channelInfo = new ChannelInfo
            {
                Component = ComponentInfo.FromXml(xml.Element("component"), null)
            };

            // The groups element is optional and is read before the main settings, because
            // ChannelSetting.FromXml looks up its group by id in channelInfo.ChannelSettingGroups.
            if (xml.Element("channelSettingGroups") != null)
            {
                channelInfo.ChannelSettingGroups =
                    new System.Collections.ObjectModel.ObservableCollection<ChannelSettingGroup>(
                        xml.Element("channelSettingGroups").ThrowIfNull()
                            .Elements("channelSettingGroup")
                            .Select(x => ChannelSettingGroup.FromXml(x, channelInfo)));
            }

            channelInfo.MainChannelSettings = new System.Collections.ObjectModel.ObservableCollection<MainChannelSetting>(
                xml.Element("mainChannelSettings").ThrowIfNull()
                    .Elements("mainChannelSetting").Select(x => MainChannelSetting.FromXml(x, channelInfo))
                    .ToList());

            return channelInfo;
        }

        public XElement ToXml(string elementName)
        {
            // A channelSettingGroups element is always written, empty when there are no groups,
            // while FromXml also accepts it being absent.
            return new XElement(elementName,
                Component.ToXml("component"),
                new XElement("mainChannelSettings",
                    MainChannelSettings.Select(mcs => mcs.ToXml())),
                new XElement("channelSettingGroups",
                    ChannelSettingGroups.Select(x => x.ToXml()))
                );
        }

        public object Clone()
        {
            var clone = (ChannelInfo)MemberwiseClone();
            clone.MainChannelSettings =
                new System.Collections.ObjectModel.ObservableCollection<MainChannelSetting>(MainChannelSettings
                    .Select(mcs => (MainChannelSetting)mcs.Clone()));
            clone.Component = (ComponentInfo)Component.Clone(null);
            clone.ChannelSettingGroups =
                new System.Collections.ObjectModel.ObservableCollection<ChannelSettingGroup>(ChannelSettingGroups.Select(g =>
                {
                    // Each cloned group is pointed at the new owner, and Init re-subscribes its
                    // listeners to the clone's collections instead of the source's.
                    var r = (ChannelSettingGroup)g.Clone();
                    r.ChannelInfo = clone;
                    r.Init();
                    return r;
                }));

            return clone;
        }

        public bool HasReferenceToHardwareFromChannelSetting(HardwareType hardwareType)
        {
            // Substring test on each setting's expression: for hardware type id 3 it looks for
            // "hw3", so the expression "hw3&&hw5" matches.
            return MainChannelSettings.SelectMany(mcs => mcs.ChannelSettings)
                .Any(cs => cs.VisibilityExpression.Contains($"hw{hardwareType.Id}"));
        }
    }
}
