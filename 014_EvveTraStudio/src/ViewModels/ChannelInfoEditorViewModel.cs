/*
 * Editor for one channel info. It tracks a selected main channel setting and a selected channel
 * setting, and offers commands to add settings. Remove commands only raise events, so an owner can
 * act and then call RemoveMainChannelSetting or RemoveChannelSetting. It also watches the shared
 * hardware-type collection: when a hardware type's id changes, every channel setting visibility
 * expression that refers to "hw<oldId>" is rewritten to use the new id. The constructor subscribes
 * to hardware types, builds the group editor, selects the first main setting and its first
 * setting, and then creates the commands.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using EvveTra.Studio.Controls;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.ViewModels
{
    public class ChannelInfoEditorViewModel : InfrastructureViewModel
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public ChannelInfoViewModel ChannelInfo { get; set; }

        /// <summary>
        /// Shared collection. The editor subscribes to each item's IdChanged event and to the
        /// collection's CollectionChanged event.
        /// </summary>
        public ObservableCollection<HardwareType> HardwareTypes { get; }

        public List<HardwareType> UnitHardwareTypes { get; set; }

        public ChannelSettingGroupsEditorModel ChannelSettingGroupsEditor { get; set; }

        public string ChannelSettingGroupLabelText => Resources.ChannelInfoEditorRes.ChannelSettingGroupLabelText;

        public string ChannelSettingGroupsHeaderText => Resources.ChannelInfoEditorRes.ChannelSettingGroupsHeaderText;

        private MainChannelSettingViewModel _selectedMainChannelSetting;
        public MainChannelSettingViewModel SelectedMainChannelSetting
        {
            get => _selectedMainChannelSetting;
            // Set raises PropertyChanged only when the value differs. Choosing another main
            // setting does not reset SelectedChannelSetting.
            set => Set(() => SelectedMainChannelSetting, ref _selectedMainChannelSetting, value);
        }

        private ChannelSettingViewModel _selectedChannelSetting;
        public ChannelSettingViewModel SelectedChannelSetting
        {
            get => _selectedChannelSetting;
            set => Set(() => SelectedChannelSetting, ref _selectedChannelSetting, value);
        }

        public ICommand AddMainChannelSettingCommand { get; set; }

        public ICommand RemoveMainChannelSettingCommand { get; set; }

        public ICommand AddChannelSettingCommand { get; set; }

        public ICommand RemoveChannelSettingCommand { get; set; }

        public ICommand EditComponentCommand { get; set; }


        /// <summary>
        /// The remove command only raises this event. Nothing is removed until a handler calls
        /// RemoveMainChannelSetting.
        /// </summary>
        public event System.Action<MainChannelSettingViewModel> RemoveMainChannelSettingRequested;

        public event System.Action<ChannelSettingViewModel> RemoveChannelSettingRequested;


        /// <summary>
        /// Used by the mock subclass. It skips the null checks, the hardware subscriptions and
        /// command creation, so the commands stay null.
        /// </summary>
        protected ChannelInfoEditorViewModel()
        {
        }

        public ChannelInfoEditorViewModel(ChannelInfoViewModel channelInfo, ObservableCollection<HardwareType> hardwareTypes, List<HardwareType> unitHardwareTypes)
        {
            // Only channelInfo and hardwareTypes are checked; unitHardwareTypes is stored as
            // given, even if null.
            if (channelInfo == null)
            {
                throw new System.ArgumentNullException(nameof(channelInfo));
            }

            if (hardwareTypes == null)
            {
                throw new System.ArgumentNullException(nameof(hardwareTypes));
            }

            ChannelInfo = channelInfo;
            HardwareTypes = hardwareTypes;
            UnitHardwareTypes = unitHardwareTypes;
            InitHardwareTypes();
            InitChannelSettingGroupsEditor();
            SetChannelSettingSelections();
            CreateCommands();
        }

        private void InitHardwareTypes()
        {
            foreach (var hardwareType in HardwareTypes)
            {
                // Existing items are subscribed here. Items added later are subscribed in
                // HardwareTypesChanged.
                hardwareType.IdChanged += HardwareTypeIdChanged;
            }

            HardwareTypes.CollectionChanged += HardwareTypesChanged;
        }

        private void InitChannelSettingGroupsEditor()
        {
            ChannelSettingGroupsEditor = new ChannelSettingGroupsEditorModel(ChannelInfo.Model);
        }

        private void SetChannelSettingSelections()
        {
            // With no main settings, both selections stay null. A main setting with no children
            // leaves SelectedChannelSetting null.
            SelectedMainChannelSetting = ChannelInfo.MainChannelSettings.FirstOrDefault();
            if (SelectedMainChannelSetting != null)
            {
                SelectedChannelSetting = SelectedMainChannelSetting.ChannelSettings.FirstOrDefault();
            }
        }

        private void CreateCommands()
        {
            AddMainChannelSettingCommand = new RelayCommand(AddMainChannelSetting);
            RemoveMainChannelSettingCommand = new RelayCommand<MainChannelSettingViewModel>(OnRemoveMainChannelSetting);

            // AddChannelSetting reads SelectedMainChannelSetting, so it can execute only while a
            // main setting is selected.
            AddChannelSettingCommand = new RelayCommand(AddChannelSetting, ChannelSettingCanBeAdded);
            RemoveChannelSettingCommand = new RelayCommand<ChannelSettingViewModel>(OnRemoveChannelSetting, ChannelSettingCanBeRemoved);

            EditComponentCommand = new RelayCommand(ShowComponentEditor);
        }

        private void AddMainChannelSetting()
        {
            // The next id is the largest existing id plus one, or 0 when there are none. For
            // example, ids 0 and 3 give 4.
            var newChannelSettingModel = new MainChannelSetting
            {
                Id = ChannelInfo.GetNextAvailableMainChannelSettingId(),
                Name = Resources.UnitTypeEditorRes.NewMainChannelSettingDefaultName
            };

            var newChannelSetting = new MainChannelSettingViewModel(newChannelSettingModel,
                ChannelInfo, HardwareTypes);

            ChannelInfo.MainChannelSettings.Add(newChannelSetting);
        }

        private void OnRemoveMainChannelSetting(MainChannelSettingViewModel mainChannelSetting)
        {
            RemoveMainChannelSettingRequested?.Invoke(mainChannelSetting);
        }

        private void AddChannelSetting()
        {
            // The expression starts as "TRUE" rather than null, because HardwareTypeIdChanged
            // calls Contains on every setting's expression.
            var newChannelSettingModel = new ChannelSetting(SelectedMainChannelSetting.Model)
            {
                Id = SelectedMainChannelSetting.GetNextAvailableChannelSettingId(),
                Name = Resources.ChannelInfoEditorRes.NewChannelSettingDefaultName,
                VisibilityExpression = "TRUE",
            };

            var newChannelSetting = new ChannelSettingViewModel(newChannelSettingModel, SelectedMainChannelSetting.Model, HardwareTypes, ChannelInfo);

            SelectedMainChannelSetting.ChannelSettings.Add(newChannelSetting);
        }

        private bool ChannelSettingCanBeAdded()
        {
            return SelectedMainChannelSetting is not null;
        }

        private void OnRemoveChannelSetting(ChannelSettingViewModel channelSetting)
        {
            RemoveChannelSettingRequested?.Invoke(channelSetting);
        }

        /// <summary>
        /// A null parameter, such as when nothing is selected in the list, disables the remove
        /// command.
        /// </summary>
        private static bool ChannelSettingCanBeRemoved(ChannelSettingViewModel setting)
        {
            return setting is not null;
        }

        private void ShowComponentEditor()
        {
            // The editor only sends the message; a messenger listener is what shows the component
            // editor.
            Messenger.Send(new ShowChannelComponentEditorRequestMessage(ChannelInfo));
        }

        /// <summary>
        /// Removes the main channel setting from the channel info and clears the selection if it was selected.
        /// </summary>
        public void RemoveMainChannelSetting(MainChannelSettingViewModel mainChannelSetting)
        {
            // The selection is cleared so it does not point at a removed item.
            // SelectedChannelSetting is left unchanged.
            ChannelInfo.MainChannelSettings.Remove(mainChannelSetting);
            if (SelectedMainChannelSetting == mainChannelSetting)
            {
                SelectedMainChannelSetting = null;
            }
        }

        /// <summary>
        /// Removes the channel setting from the selected main channel setting.
        /// </summary>
        public void RemoveChannelSetting(ChannelSettingViewModel channelSetting)
        {
            // Requires a selected main setting, and removes only from that one. A setting that
            // belongs to a different main setting is not found there and stays.
            SelectedMainChannelSetting.ChannelSettings.Remove(channelSetting);
        }

        private void HardwareTypesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets, so only added items get a handler.
            if (e.NewItems is not null)
            {
                foreach (HardwareType newItem in e.NewItems.Cast<HardwareType>())
                {
                    newItem.IdChanged += HardwareTypeIdChanged;
                }
            }
        }

        private void HardwareTypeIdChanged(uint oldId, uint newId)
        {
            // Covers every setting under every main setting, not just the selected one. Contains
            // is only a prefilter and also matches hw10 when oldId is 1. For example, with oldId 1
            // and newId 7, "hw1 AND hw10" becomes "hw7 AND hw10".
            foreach (var channelSetting in ChannelInfo.MainChannelSettings.SelectMany(x => x.ChannelSettings).Where(x => x.Model.VisibilityExpression.Contains($"hw{oldId}")))
            {
                // We use Regex.Replace over string.Replace so that "hw1" isn't also replaced with "hw10" for instance
                channelSetting.VisibilityExpression = Regex.Replace(channelSetting.VisibilityExpression, $@"\bhw{oldId}\b", $"hw{newId}");
            }
        }

        /// <summary>
        /// Message sent to the messenger when the component editor is requested, carrying the
        /// channel info to edit.
        /// </summary>
        public class ShowChannelComponentEditorRequestMessage
        {
            public ShowChannelComponentEditorRequestMessage(ChannelInfoViewModel channelInfo)
            {
                ChannelInfo = channelInfo;
            }

            public ChannelInfoViewModel ChannelInfo { get; set; }
        }
    }

    /// <summary>
    /// Design-time data: one main setting "A" with id 1 and one child with id 2, placed in an
    /// active group named in two languages. It is built through the protected constructor, so there
    /// are no commands or hardware subscriptions, and the hardware list is empty.
    /// </summary>
    public class MockChannelInfoEditorViewModel : ChannelInfoEditorViewModel
    {
        public MockChannelInfoEditorViewModel()
        {
            var channelInfo = new ChannelInfo()
            {
                Component = new ComponentInfo(null)
            };
            var group = new ChannelSettingGroup(channelInfo)
            {
                IsActive = true,
                Names = new ObservableCollection<ChannelSettingGroupName>()
                {
                    new ChannelSettingGroupName()
                    {
                        LanguageCultureName = "en-GB",
                        Name = "English group"
                    },
                    new ChannelSettingGroupName()
                    {
                        LanguageCultureName = "sv-SE",
                        Name = "Svensk grupp"
                    },
                }
            };
            var mainChannelSetting = new MainChannelSetting()
            {
                Id = 1,
                Name = "A",
            };
            mainChannelSetting.ChannelSettings = new ObservableCollection<ChannelSetting>()
            {
                new ChannelSetting(mainChannelSetting)
                {
                    Id = 2,
                    Name = "A - A",
                    ChannelSettingGroup = group
                }
            };
            channelInfo.MainChannelSettings.Add(mainChannelSetting);
            channelInfo.ChannelSettingGroups.Add(group);

            ChannelInfo = new ChannelInfoViewModel(channelInfo, new List<HardwareType>());

            // Selects the first items directly, matching what SetChannelSettingSelections would
            // choose.
            SelectedMainChannelSetting = ChannelInfo.MainChannelSettings.First();
            SelectedChannelSetting = SelectedMainChannelSetting.ChannelSettings.First();

            ChannelSettingGroupsEditor = new MockChannelSettingGroupsEditorModel();
        }
    }
}
