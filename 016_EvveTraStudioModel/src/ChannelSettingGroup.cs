/*
 * Represents a group that channel settings can be assigned to, with a name per language and an
 * active flag. It keeps IsUsedByChannelSetting and the name-derived properties observable. Init
 * wires listeners down the owner's tree: the ChannelInfo itself, its MainChannelSettings
 * collection, each main setting's ChannelSettings collection and each setting's group id, plus
 * this group's Names and each name. When any of these change, the group raises PropertyChanged for
 * the derived properties so bound views refresh. Init can be called again, as ChannelInfo.Clone
 * does after re-parenting a clone.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Model
{
    public class ChannelSettingGroup : ObservableObject, System.ICloneable
    {
        private bool _isActive;

        public ChannelInfo ChannelInfo { get; set; }
        public System.Guid Id { get; set; }

        public bool IsActive
        {
            get => _isActive;
            set => Set(() => IsActive, ref _isActive, value);
        }

        public ObservableCollection<ChannelSettingGroupName> Names { get; set; }

        /// <summary>
        /// Single throws unless exactly one name has this culture; GetDefaultNames supplies both,
        /// but names read from XML must include them too.
        /// </summary>
        public ChannelSettingGroupName EnglishName => Names.Single(x => x.LanguageCultureName == "en-GB");
        public ChannelSettingGroupName SwedishName => Names.Single(x => x.LanguageCultureName == "sv-SE");

        /// <summary>
        /// False when ChannelInfo is null; otherwise true if any setting in any main setting refers
        /// to this group's Id.
        /// </summary>
        public bool IsUsedByChannelSetting => ChannelInfo?.MainChannelSettings.SelectMany(mcs => mcs.ChannelSettings)
            .Any(cs => cs.ChannelSettingGroupId == Id) ?? false;

        public string IsUsedByChannelSettingToolTipText => string.Format(ChannelSettingGroupResources.IsUsedByChannelSettingToolTipText, CurrentCultureName);

        /// <summary>
        /// Uses the name whose culture equals the current culture name, for example "sv-SE", and
        /// falls back to the en-GB name when none matches.
        /// </summary>
        public string CurrentCultureName => (Names.FirstOrDefault(n => n.LanguageCultureName == CultureInfo.CurrentCulture.Name) ?? EnglishName).Name;

        public ChannelSettingGroup(ChannelInfo channelInfo)
        {
            ChannelInfo = channelInfo;
            // A fresh group gets a new Guid and the two default names; FromXml overrides these.
            Id = System.Guid.NewGuid();
            IsActive = false;
            Names = GetDefaultNames();
            Init();
        }

        /// <summary>
        /// Needs a non-null ChannelInfo, since InitChannelInfoListeners subscribes to it directly.
        /// </summary>
        public void Init()
        {
            InitNameListeners();
            InitChannelInfoListeners();
            InitChannelSettingListeners();
        }

        private void InitNameListeners()
        {
            Names.CollectionChanged -= NamesChanged;
            Names.CollectionChanged += NamesChanged;

            foreach (var name in Names)
            {
                name.PropertyChanged -= NameChanged;
                name.PropertyChanged += NameChanged;
            }
        }

        /// <summary>
        /// Keeps per-name listeners in step with the Names collection: added names are subscribed
        /// and removed ones released.
        /// </summary>
        private void NamesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var name in e.NewItems.OfType<ChannelSettingGroupName>())
                {
                    name.PropertyChanged -= NameChanged;
                    name.PropertyChanged += NameChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var name in e.OldItems.OfType<ChannelSettingGroupName>())
                {
                    name.PropertyChanged -= NameChanged;
                }
            }
        }

        private void NameChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Name change affects the displayed culture name and the tooltip text built
            // from it.
            if (e.PropertyName == nameof(ChannelSettingGroupName.Name))
            {
                RaisePropertyChanged(() => CurrentCultureName);
                RaisePropertyChanged(() => IsUsedByChannelSettingToolTipText);
            }
        }

        private void InitChannelInfoListeners()
        {
            ChannelInfo.PropertyChanged -= ChannelInfoPropertyChanged;
            ChannelInfo.PropertyChanged += ChannelInfoPropertyChanged;
        }

        private void ChannelInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the owner swaps in a new MainChannelSettings collection, listeners are attached
            // to the new one.
            if (e.PropertyName == nameof(ChannelInfo.MainChannelSettings))
                InitChannelSettingListeners();
        }

        private void InitChannelSettingListeners()
        {
            // There is nothing to watch yet when the collection is null.
            if (ChannelInfo.MainChannelSettings == null)
                return;

            ChannelInfo.MainChannelSettings.CollectionChanged -= MainChannelSettingsChanged;
            ChannelInfo.MainChannelSettings.CollectionChanged += MainChannelSettingsChanged;

            foreach (var mainChannelSetting in ChannelInfo.MainChannelSettings)
            {
                mainChannelSetting.ChannelSettings.CollectionChanged += ChannelSettingsChanged;
                foreach (var channelSetting in mainChannelSetting.ChannelSettings)
                {
                    channelSetting.PropertyChanged -= ChannelSettingPropertyChanged;
                    channelSetting.PropertyChanged += ChannelSettingPropertyChanged;
                }
            }
        }

        private void MainChannelSettingsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing a main setting can change whether any setting points at this
            // group.
            RaisePropertyChanged(() => IsUsedByChannelSetting);

            if (e.NewItems != null)
            {
                foreach (var mainChannelSetting in e.NewItems.OfType<MainChannelSetting>())
                {
                    mainChannelSetting.ChannelSettings.CollectionChanged += ChannelSettingsChanged;
                    foreach (var channelSetting in mainChannelSetting.ChannelSettings)
                    {
                        channelSetting.PropertyChanged -= ChannelSettingPropertyChanged;
                        channelSetting.PropertyChanged += ChannelSettingPropertyChanged;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var mainChannelSetting in e.OldItems.OfType<MainChannelSetting>())
                {
                    // Removed main settings are released so their later changes no longer reach
                    // this group.
                    mainChannelSetting.ChannelSettings.CollectionChanged -= ChannelSettingsChanged;
                    foreach (var channelSetting in mainChannelSetting.ChannelSettings)
                    {
                        channelSetting.PropertyChanged -= ChannelSettingPropertyChanged;
                    }
                }
            }
        }

        private void ChannelSettingsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsUsedByChannelSetting);

            if (e.NewItems != null)
                foreach (var channelSetting in e.NewItems.OfType<ChannelSetting>())
                {
                    channelSetting.PropertyChanged -= ChannelSettingPropertyChanged;
                    channelSetting.PropertyChanged += ChannelSettingPropertyChanged;
                }

            if (e.OldItems != null)
                foreach (var channelSetting in e.OldItems.OfType<ChannelSetting>())
                {
                    channelSetting.PropertyChanged -= ChannelSettingPropertyChanged;
                }
        }

        /// <summary>
        /// Only reassigning a setting's group id can change usage; other property changes are
        /// ignored.
        /// </summary>
        private void ChannelSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChannelSetting.ChannelSettingGroupId))
                RaisePropertyChanged(() => IsUsedByChannelSetting);
        }

        private static ObservableCollection<ChannelSettingGroupName> GetDefaultNames()
        {
            // Both default names start with empty Name text.
            return new ObservableCollection<ChannelSettingGroupName>()
            {
                new ChannelSettingGroupName()
                {
                    LanguageCultureName = "en-GB"
                },
                new ChannelSettingGroupName()
                {
                    LanguageCultureName = "sv-SE"
                },
            };
        }

        public static ChannelSettingGroup FromXml(XElement xml, ChannelInfo channelInfo)
        {
            // The constructor subscribes to channelInfo and assigns a new Id and default names,
            // which the initializer then replaces with the id, flag and names from XML.
            var result = new ChannelSettingGroup(channelInfo)
            {
                Id = xml.GetAttributeValue<System.Guid>("id"),
                IsActive = xml.GetAttributeValue<bool>("isActive"),
                Names = new ObservableCollection<ChannelSettingGroupName>(
                    xml.Element("names").ThrowIfNull().Elements("name").Select(ChannelSettingGroupName.FromXml))
            };

            return result;
        }

        public object Clone()
        {
            // The clone gets its own copies of the names but still points at this group's
            // ChannelInfo; ChannelInfo.Clone reassigns it and calls Init.
            var clone = (ChannelSettingGroup) MemberwiseClone();
            clone.Names =
                new ObservableCollection<ChannelSettingGroupName>(Names.Select(x => (ChannelSettingGroupName) x.Clone()));

            return clone;
        }

        public XElement ToXml()
        {
            // Writes the id, the active flag and each name. ChannelInfo is not serialized, because
            // FromXml receives it from the caller.
            return new XElement("channelSettingGroup",
                new XAttribute("id", Id),
                new XAttribute("isActive", IsActive),
                new XElement("names",
                    Names.Select(x => x.ToXml())));
        }
    }
}
