/*
 * Wraps a ChannelSetting model for editing. The Id, Name and VisibilityExpression setters write
 * straight into the model and raise a change notification only when the value actually differs. A
 * list of group choices is kept in step with the channel info model: it starts with an empty
 * choice, followed by the active groups sorted by name. The list is rebuilt whenever groups are
 * added or removed or a group's IsActive changes, and picking a choice copies that group and its
 * id into the model. Visibility expressions are evaluated per channel by resolving hardware and
 * channel-number identifiers, and Cleanup and Tombstone detach the handlers attached during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.Validators.ChannelSettings;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.ViewModels
{
    public class ChannelSettingViewModel : ViewModelBase
    {
        private ObservableCollection<GroupChoice> _groupChoices;
        private GroupChoice _selectedGroupChoice;
        private PropertyObserver<ChannelSettingViewModel> _groupChoiceObserver;

        public ChannelSetting Model { get; set; }

        public MainChannelSetting MainChannelSetting { get; set; }

        public IEnumerable<HardwareType> HardwareTypes { get; set; }

        public uint Id { 
            get { return Model.Id; }
            set { 
                if (Model.Id == value) {
                    return;
                }

                // Ids must be unique across every channel setting in MainChannelSetting; a clash
                // throws before the model is touched, so the old id stays in place.
                if (MainChannelSetting.ChannelSettings.Any(cs => cs.Id == value)) {
                    throw new ArgumentException(Resources.UnitTypeEditorRes.ChannelSettingIdAlreadyUsedErrorMessage);
                }

                Model.Id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string Name {
            get { return Model.Name; }
            set { 
                if (Model.Name == value) {
                    return;
                }

                Model.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string VisibilityExpression
        {
            get { return Model.VisibilityExpression; }
            set
            {
                if (Model.VisibilityExpression == value)
                {
                    return;
                }

                Model.VisibilityExpression = value;
                RaisePropertyChanged(() => VisibilityExpression);
            }
        }

        public ChannelInfoViewModel ChannelInfo { get; set; }

        public ObservableCollection<GroupChoice> GroupChoices
        {
            get { return _groupChoices; }
            set { Set(() => GroupChoices, ref _groupChoices, value); }
        }

        public GroupChoice SelectedGroupChoice
        {
            get { return _selectedGroupChoice; }
            set { Set(() => SelectedGroupChoice, ref _selectedGroupChoice, value); }
        }

        public ChannelSettingViewModel(ChannelSetting model, MainChannelSetting mainChannelSetting, IEnumerable<HardwareType> hardwareTypes, ChannelInfoViewModel channelInfo)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (mainChannelSetting == null) throw new ArgumentNullException(nameof(mainChannelSetting));

            Model = model;
            MainChannelSetting = mainChannelSetting;
            HardwareTypes = hardwareTypes;
            ChannelInfo = channelInfo;

            // The list is loaded before the selection observer is registered, so the initial
            // selection found here is not written back into the model.
            LoadChannelSettingGroupChoices();
            // Handlers are attached both to the collection and to each existing group; groups
            // added later are hooked up in ChannelSettingGroupsChanged.
            LoadChannelSettingGroupChoicesWhenNeeded();

            SyncSelectedGroupChoiceToModelGroup();
        }

        private void SyncSelectedGroupChoiceToModelGroup()
        {
            // Choosing the empty choice sets both the group and its id to null. A null selection
            // is ignored, so the model keeps its group when a reload finds no matching choice, for
            // example when its group was made inactive.
            _groupChoiceObserver = new PropertyObserver<ChannelSettingViewModel>(this).RegisterHandler(x => x.SelectedGroupChoice, (x) =>
            {
                if (SelectedGroupChoice != null)
                {
                    x.Model.ChannelSettingGroup = SelectedGroupChoice.Group;
                    x.Model.ChannelSettingGroupId = SelectedGroupChoice.Group?.Id;
                }
            });
        }

        private void LoadChannelSettingGroupChoicesWhenNeeded()
        {
            ChannelInfo.Model.ChannelSettingGroups.CollectionChanged += ChannelSettingGroupsChanged;

            foreach (var channelSettingGroup in ChannelInfo.Model.ChannelSettingGroups)
            {
                channelSettingGroup.PropertyChanged += ChannelSettingGroupPropertyChanged;
            }
        }

        private void ChannelSettingGroupsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove change the per-group subscriptions; every action, including
            // Reset or Replace, still rebuilds the choice list below.
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var channelSettingGroup in args.OldItems.OfType<ChannelSettingGroup>())
                {
                    channelSettingGroup.PropertyChanged -= ChannelSettingGroupPropertyChanged;
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var channelSettingGroup in args.NewItems.OfType<ChannelSettingGroup>())
                {
                    channelSettingGroup.PropertyChanged += ChannelSettingGroupPropertyChanged;
                }
            }

            LoadChannelSettingGroupChoices();
        }

        private void ChannelSettingGroupPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only IsActive affects which groups are listed, so other property changes do not
            // trigger a rebuild.
            if (args.PropertyName == nameof(ChannelSettingGroup.IsActive))
            {
                LoadChannelSettingGroupChoices();
            }
        }

        private void LoadChannelSettingGroupChoices()
        {
            var groupChoices = ChannelInfo.Model
                .ChannelSettingGroups
                .Where(g => g.IsActive)
                .OrderBy(g => g.CurrentCultureName)
                .Select(g => new GroupChoice(g));

            // Every reload creates new GroupChoice instances and a new collection, so bindings
            // receive a GroupChoices change rather than item-level updates.
            GroupChoices = new ObservableCollection<GroupChoice>(new[] { GroupChoice.Empty() }.Concat(groupChoices));

            // A model with a null ChannelSettingGroupId matches the empty choice, because its null
            // Group gives null == null. A model whose group id is 5 matches the active group with
            // Id 5; if that group is inactive, the selection becomes null. SingleOrDefault throws
            // if two choices share the same id.
            SelectedGroupChoice = GroupChoices.SingleOrDefault(x => x.Group?.Id == Model.ChannelSettingGroupId);
        }

        public bool EvaluateVisibilityExpression(ChannelViewModel channel)
        {
            // The local function captures channel, so the evaluator can resolve each identifier it
            // meets in the expression against that specific channel.
            return ExpressionEvaluator.Evaluate(VisibilityExpression, GetIdentifierValue);

            object GetIdentifierValue(string identifier)
                => GetExpressionIdentifierValue(identifier, channel);
        }

        private object GetExpressionIdentifierValue(string identifier, ChannelViewModel channel)
        {
            // For example, "hw3" yields true only when the channel's HardwareSupport has an entry
            // with HardwareTypeId 3 and IsSupported set. "uhw3" does not start with "hw", so it
            // falls through to the unit branch below.
            if (identifier.StartsWith("hw"))
            {
                var hardwareType = channel.HardwareSupport
                    .SingleOrDefault(hw => hw.IsSupported && $"hw{hw.HardwareTypeId}" == identifier);

                return hardwareType != null;
            }
            else if (identifier.StartsWith("uhw"))
            {
                // The unit-level branch reads support from the channel's unit through its
                // UnitChannelGroup rather than from the channel itself.
                var unitHardwareSupport = channel.UnitChannelGroup.Unit.HardwareSupport;

                var hardwareType = unitHardwareSupport
                    .SingleOrDefault(hw => hw.IsSupported && $"uhw{hw.HardwareTypeId}" == identifier);

                return hardwareType != null;
            }
            else if (identifier == "channelnr")
            {
                // The number is boxed as long, so the evaluator always sees channel numbers as
                // 64-bit integers.
                return (long)channel.Number;
            }

            // Any identifier other than the hw, uhw and channelnr forms aborts evaluation with
            // this exception.
            throw new Exception("Unknown identifier");
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // This mirrors the constructor's attachments: the selection observer, the collection
            // handler and the IsActive handler on each group that is in the collection now.
            _groupChoiceObserver.UnregisterHandler(x => x.SelectedGroupChoice);

            ChannelInfo.Model.ChannelSettingGroups.CollectionChanged -= ChannelSettingGroupsChanged;
            foreach (var channelSettingGroup in ChannelInfo.Model.ChannelSettingGroups)
            {
                channelSettingGroup.PropertyChanged -= ChannelSettingGroupPropertyChanged;
            }
        }

        public void Tombstone()
        {
            // Name-change handlers on the current choices are detached first, then Cleanup removes
            // the view model's own subscriptions.
            foreach (var groupChoice in GroupChoices)
            {
                groupChoice.Tombstone();
            }

            Cleanup();
        }

        /// <summary>
        /// A single entry in the group dropdown. Text shows the group's current-culture name, or a
        /// placeholder for the empty choice. A Text change is raised whenever a Name on any of the
        /// group's names changes, covering only the name objects present when the choice was built.
        /// </summary>
        public class GroupChoice : InfrastructureViewModel
        {
            public ChannelSettingGroup Group { get; set; }

            public string Text
            {
                get { return Group != null ? Group.CurrentCultureName : Resources.CommonRes.NotSelectedPlaceholderText; }
            }

            public GroupChoice(ChannelSettingGroup group)
            {
                Group = group;

                RefreshTextWhenNeeded();
            }

            private void RefreshTextWhenNeeded()
            {
                if (Group != null)
                {
                    foreach (var groupName in Group.Names)
                    {
                        groupName.PropertyChanged += RefreshTextOnGroupNameChange;
                    }
                }
            }

            private void RefreshTextOnGroupNameChange(object sender, PropertyChangedEventArgs args)
            {
                if (args.PropertyName == nameof(ChannelSettingGroupName.Name))
                {
                    RaisePropertyChanged(() => Text);
                }
            }

            public static GroupChoice Empty() => new GroupChoice(null);

            public void Tombstone()
            {
                // The empty choice has no Group, so there is nothing to detach for it.
                if (Group?.Names != null)
                {
                    foreach (var groupName in Group.Names)
                    {
                        groupName.PropertyChanged -= RefreshTextOnGroupNameChange;
                    }
                }
            }
        }
    }
}
