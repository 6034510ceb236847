/*
 * One language's display name for a channel setting group, identified by a Guid, with XML reading
 * and writing. Name raises PropertyChanged, which the owning group listens to.
 */
using System;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Model
{
    public class ChannelSettingGroupName : ObservableObject, System.ICloneable
    {
        private string _name;

        public System.Guid Id { get; set; }

        public string LanguageCultureName { get; set; }

        public string Name
        {
            get => _name;
            set => Set(() => Name, ref  _name, value);
        }

        public ChannelSettingGroupName()
        {
            // Each new name gets its own Guid and empty strings; FromXml replaces all three from
            // attributes.
            Id = System.Guid.NewGuid();
            LanguageCultureName = string.Empty;
            Name = string.Empty;
        }

        public static ChannelSettingGroupName FromXml(XElement xml)
        {
            return new ChannelSettingGroupName()
            {
                Id = xml.GetAttributeValue<System.Guid>("id"),
                LanguageCultureName = xml.GetAttributeValue<string>("languageCultureName"),
                Name = xml.GetAttributeValue<string>("name")
            };
        }

        /// <summary>
        /// The shallow copy keeps the same Id, so a cloned name is written with the source's id.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public XElement ToXml()
        {
            return new XElement("name", new XAttribute("id", Id), new XAttribute("languageCultureName", LanguageCultureName), new XAttribute("name", Name));
        }
    }
}
