/*
 * Wraps a model Channel for editing, exposing its name, number and direction, and keeping four
 * filtered lists (input and output main channel settings, and the channel settings under the
 * selected main setting) with a selection in each that is written back to the model. The populate
 * methods fill each list from the unit channel group, keeping only settings whose visibility
 * expression evaluates true against this view model, and must run main list before sub list
 * because the sub list is read from the selected main setting. _initialPopulate stops the main
 * setters from repopulating their sub lists while PopulateSettings runs them in order, and
 * _allowNullValues lets the populate methods clear a selection that the setters otherwise refuse.
 * A change to a hardware support item's IsSupported triggers a full repopulate. The Old*
 * properties remember the previous pair of selections so ResetSettingsAndChangedHardwareSupport
 * can roll back.
 */
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Model;
using EvveTra.Wpf.Controls;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace EvveTra.Studio.ViewModels
{
    public class ChannelViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the four selections; each setter mirrors its value's Model into the
        /// matching Channel property.
        /// </summary>
        private MainChannelSettingViewModel _inMainChannelSetting;
        private ChannelSettingViewModel _inChannelSetting;
        private MainChannelSettingViewModel _outMainChannelSetting;
        private ChannelSettingViewModel _outChannelSetting;

        /// <summary>
        /// True only while PopulateSettings runs.
        /// </summary>
        private bool _initialPopulate;
        /// <summary>
        /// Setters ignore null unless this is true; only the main populate methods raise it, around
        /// their own assignment.
        /// </summary>
        private bool _allowNullValues;
        private readonly bool _shouldHandleHardwareSupportChange;

        public Guid Guid { get { return Channel.Guid; } }
        public EvveTra.Studio.Model.Channel Channel { get; set; }
        public uint Id { get { return Channel.PhysicalChannelIdentifier; } }

        public HardwareTypeSupportViewModel ChangedHardwareSupport { get; set; }
        public ChannelNodeViewModel InChannelNode { get; set; }
        public ChannelNodeViewModel OutChannelNode { get; private set; }

        public ChannelInfoViewModel ChannelInfo { get; private set; }
        public bool RepopulateSettingsOnHardwareSupportChanged { get; private set; }

        public ViewModelCollectionProxy<HardwareTypeSupportViewModel, Model.HardwareTypeSupport> HardwareSupport { get; set; }
        public ObservableCollection<MainChannelSettingViewModel> InMainChannelSettings { get; set; }
        public ObservableCollection<ChannelSettingViewModel> InChannelSettings { get; set; }
        public ObservableCollection<MainChannelSettingViewModel> OutMainChannelSettings { get; set; }
        public ObservableCollection<ChannelSettingViewModel> OutChannelSettings { get; set; }

        public string SubTitle
        {
            // TrimEnd removes any trailing commas and spaces, so Number 3 with an empty
            // DirectionText gives "<Number>: 3" instead of "<Number>: 3, ".
            get { return $"{CommonRes.Number}: {Number}, {DirectionText}".TrimEnd(", ".ToCharArray()); }
        }

        /// <summary>
        /// A direction from a placed schema node overrides the model's direction.
        /// </summary>
        public ChannelDirection ActiveDirection { get { return PlacedDirection ?? Direction; } }

        public virtual ChannelDirection? PlacedDirection { get { return GetPlacedDirection(); } }

        public bool IsPlacedInSchema { get { return PlacedDirection != null; } }

        public ChannelDirection Direction { get { return Channel.Direction; } }

        public string DirectionText { get { return string.Join(" / ", ActiveGroupNames); } }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Unplaced channels list every group name available for their active direction; a placed
        /// channel shows only the group of its current setting for the placed direction.
        /// </summary>
        public string[] ActiveGroupNames
        {
            get
            {
                if (!IsPlacedInSchema)
                {
                    return AvailableGroupNames;
                }

                return new string[] { PlacedGroupName };
            }
        }

        private string PlacedGroupName
        {
            get
            {
                if (PlacedDirection == null)
                {
                    return string.Empty;
                }

                return GetChannelSettingGroupText(PlacedDirection == ChannelDirection.Input
                        ? _inChannelSetting
                        : _outChannelSetting, PlacedDirection.Value);
            }
        }

        private string[] AvailableGroupNames
        {
            get
            {
                var groupNames = new List<string>();

                if (ActiveDirection == ChannelDirection.Input ||
                    ActiveDirection == ChannelDirection.Both)
                {
                    groupNames.AddRange(InMainChannelSettings
                        .SelectMany(mcs => mcs.ChannelSettings)
                        .Select(cs => GetChannelSettingGroupText(cs, ChannelDirection.Input)));
                }

                if (ActiveDirection == ChannelDirection.Output ||
                    ActiveDirection == ChannelDirection.Both)
                {
                    groupNames.AddRange(OutMainChannelSettings
                        .SelectMany(mcs => mcs.ChannelSettings)
                        .Select(cs => GetChannelSettingGroupText(cs, ChannelDirection.Output)));
                }

                // Duplicates collapse and names are sorted: groups "B", "A", "B" yield ["A", "B"].
                // Ungrouped settings contribute the direction label, so a Both channel with
                // ungrouped settings lists both the input and output labels.
                return groupNames.Distinct().OrderBy(n => n).ToArray();
            }
        }

        /// <summary>
        /// A null setting gives an empty string; otherwise the group's current-culture name,
        /// falling back to the direction label when the setting has no group.
        /// </summary>
        private string GetChannelSettingGroupText(ChannelSettingViewModel setting, ChannelDirection direction)
        {
            if (setting == null)
            {
                return string.Empty;
            }

            return setting.Model.ChannelSettingGroup != null
                ? setting.Model.ChannelSettingGroup.CurrentCultureName
                : GetChannelDirectionText(direction);
        }

        [UserProperty(Description = "Name")]
        public string Name
        {
            get { return Channel.Name; }
            set
            {
                // Returning early avoids a PropertyChanged for an unchanged value.
                if (Channel.Name == value)
                {
                    return;
                }

                Channel.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public int Number
        {
            get { return Channel.Number; }
            set
            {
                if (Channel.Number == value)
                {
                    return;
                }

                Channel.Number = value;
                RaisePropertyChanged(() => Number);
                // Listeners bound to Id are notified along with Number.
                RaisePropertyChanged(() => Id);
            }
        }

        public MainChannelSettingViewModel OldInMainChannelSetting { get; set; }
        public MainChannelSettingViewModel InMainChannelSetting
        {
            get { return _inMainChannelSetting; }
            set
            {
                // Null is refused unless a populate method set _allowNullValues, and an unchanged
                // value returns before any side effect.
                if (value == null && !_allowNullValues)
                {
                    return;
                }
                if (_inMainChannelSetting == value)
                {
                    return;
                }

                // Both previous values are captured before the change so a later reset can restore
                // the pair.
                OldInChannelSetting = InChannelSetting;
                OldInMainChannelSetting = _inMainChannelSetting;

                _inMainChannelSetting = value;
                Channel.InMainChannelSetting = (value != null ? value.Model : null);

                if (!_initialPopulate)
                {
                    // The sub list is rebuilt from the new main setting's children and its first
                    // supported entry selected, since the old sub setting came from the previous
                    // main setting.
                    PopulateInChannelSettings(true);
                }

                RaisePropertyChanged(() => InMainChannelSetting);
                RefreshDirection();
            }
        }

        public ChannelSettingViewModel OldInChannelSetting { get; private set; }
        public ChannelSettingViewModel InChannelSetting
        {
            get { return _inChannelSetting; }
            set
            {
                if (value == null && !_allowNullValues)
                {
                    return;
                }
                if (_inChannelSetting == value)
                {
                    return;
                }

                // Records the outgoing pair just like the main setter.
                OldInChannelSetting = InChannelSetting;
                OldInMainChannelSetting = _inMainChannelSetting;

                _inChannelSetting = value;
                Channel.InChannelSetting = (value != null ? value.Model : null);
                RaisePropertyChanged(() => InChannelSetting);
                RefreshDirection();
            }
        }

        public MainChannelSettingViewModel OldOutMainChannelSetting { get; set; }
        public MainChannelSettingViewModel OutMainChannelSetting
        {
            get { return _outMainChannelSetting; }
            set
            {
                if (value == null && !_allowNullValues)
                {
                    return;
                }
                if (_outMainChannelSetting == value)
                {
                    return;
                }

                // Same capture as the input side.
                OldOutChannelSetting = _outChannelSetting;
                OldOutMainChannelSetting = _outMainChannelSetting;

                _outMainChannelSetting = value;
                Channel.OutMainChannelSetting = (value != null ? value.Model : null);

                if (!_initialPopulate)
                {
                    PopulateOutChannelSettings(true);
                }

                RaisePropertyChanged(() => OutMainChannelSetting);
                RefreshDirection();
            }
        }

        public ChannelSettingViewModel OldOutChannelSetting { get; set; }
        public ChannelSettingViewModel OutChannelSetting
        {
            get { return _outChannelSetting; }
            set
            {
                if (value == null && !_allowNullValues)
                {
                    return;
                }
                if (_outChannelSetting == value)
                {
                    return;
                }

                // The capture order differs from OutMainChannelSetting but both values are saved
                // before the change.
                OldOutMainChannelSetting = _outMainChannelSetting;
                OldOutChannelSetting = _outChannelSetting;

                _outChannelSetting = value;
                Channel.OutChannelSetting = (value != null ? value.Model : null);

                RaisePropertyChanged(() => OutChannelSetting);
                RefreshDirection();
            }
        }

        public UnitViewModel.ChannelGroup UnitChannelGroup { get; set; }

        /// <summary>
        /// The input node wins when both nodes are placed.
        /// </summary>
        public ChannelNodeViewModel PlacedChannelNode { get { return (InChannelNode.IsPlacedInSchema) ? InChannelNode : (OutChannelNode.IsPlacedInSchema ? OutChannelNode : null); } }

        public ChannelViewModel()
        {
            _shouldHandleHardwareSupportChange = true;
        }

        /// <summary>
        /// Order matters: HardwareSupport and the empty collections must exist before
        /// PopulateSettings fills them, and RepopulateSettingsOnHardwareSupportChanged is switched
        /// on only at the end, so IsSupported changes during construction are ignored.
        /// </summary>
        public ChannelViewModel(Model.Channel channel, UnitViewModel.ChannelGroup unitChannelGroup, ProjectViewModel project, Func<Model.Connection, ConnectionViewModel> getConnectionVm = null)
            : this()
        {
            Parent = unitChannelGroup;

            ExceptionHelper.ThrowIfNull(channel, "channel");
            Channel = channel;
            UnitChannelGroup = unitChannelGroup;

            // Builds a UnitViewModel from the model's unit when the group has none.
            if (unitChannelGroup.Unit == null && Channel.UnitChannelGroup.Unit != null)
            {
                UnitChannelGroup.Unit = new UnitViewModel(Channel.UnitChannelGroup.Unit, project, true);
            }

            // Input channels use the group's InChannel; Output and Both use OutChannel.
            ChannelInfo = Direction == ChannelDirection.Input ? unitChannelGroup.InChannel : unitChannelGroup.OutChannel;

            InitHardwareSupport();
            InitSettings();
            PopulateSettings();
            InitNodes(project, getConnectionVm);

            RepopulateSettingsOnHardwareSupportChanged = true;
        }

        private void InitNodes(ProjectViewModel project, Func<Model.Connection, ConnectionViewModel> getConnectionVm)
        {
            InChannelNode = new ChannelNodeViewModel(project.DefaultSchemaDesigner, this, ChannelDirection.Input, getConnectionVm);
            OutChannelNode = new ChannelNodeViewModel(project.DefaultSchemaDesigner, this, ChannelDirection.Output, getConnectionVm);
        }

        private void InitSettings()
        {
            InMainChannelSettings = new ObservableCollection<MainChannelSettingViewModel>();
            InChannelSettings = new ObservableCollection<ChannelSettingViewModel>();
            OutMainChannelSettings = new ObservableCollection<MainChannelSettingViewModel>();
            OutChannelSettings = new ObservableCollection<ChannelSettingViewModel>();
        }

        private void InitHardwareSupport()
        {
            // The proxy maps view models to models and builds a new HardwareTypeSupportViewModel
            // for each model item.
            HardwareSupport = new ViewModelCollectionProxy<HardwareTypeSupportViewModel, HardwareTypeSupport>(
                Channel.HardwareSupport, vm => vm.Model, model => new HardwareTypeSupportViewModel(model));

            HardwareSupport.CollectionItemPropertyChanged += HardwareSupport_CollectionItemPropertyChanged;
        }

        private void PopulateSettings()
        {
            _initialPopulate = true;
            PopulateInMainChannelSettings(false);
            PopulateInChannelSettings(false);
            PopulateOutMainChannelSettings(false);
            PopulateOutChannelSettings(false);
            _initialPopulate = false;
        }

        private void RefreshDirection()
        {
            RaisePropertyChanged(() => Direction);
            RaisePropertyChanged(() => DirectionText);
            RaisePropertyChanged(() => ActiveDirection);
            RaisePropertyChanged(() => PlacedDirection);
            RaisePropertyChanged(() => SubTitle);
            RaisePropertyChanged(() => IsPlacedInSchema);
        }

        private void HardwareSupport_CollectionItemPropertyChanged(ViewModelBase hardwareSupport, PropertyChangedEventArgs e)
        {
            // Only IsSupported changes count, and only while repopulation is enabled.
            if (e.PropertyName != "IsSupported" ||
                !RepopulateSettingsOnHardwareSupportChanged ||
                !_shouldHandleHardwareSupportChange)
            {
                return;
            }

            // The changed item is exposed only while HandleHardwareSupportChange runs and is
            // cleared afterwards.
            ChangedHardwareSupport = hardwareSupport as HardwareTypeSupportViewModel;
            HandleHardwareSupportChange();
            ChangedHardwareSupport = null;
        }

        public void HandleHardwareSupportChange()
        {
            // Main lists go before their sub lists because each sub list is read from the selected
            // main setting.
            PopulateInMainChannelSettings(false);
            PopulateInChannelSettings(false);
            PopulateOutMainChannelSettings(false);
            PopulateOutChannelSettings(false);
        }

        public void HandleUnitHardwareSupportChange(uint hwTypeId)
        {
            // For hwTypeId 12 the identifier is "hw12", searched for as a substring of each
            // visibility expression.
            string hardwareIdentifier = string.Format("hw{0}", hwTypeId);

            // Only a direction whose settings mention the identifier is repopulated.
            if (UnitChannelGroup.OutChannel.MainChannelSettings
                .Any(mcs => mcs.ChannelSettings.Any(cs => cs.VisibilityExpression.Contains(hardwareIdentifier))))
            {
                PopulateOutMainChannelSettings(false);
                PopulateOutChannelSettings(false);
            }

            if (UnitChannelGroup.InChannel.MainChannelSettings
                .Any(mcs => mcs.ChannelSettings.Any(cs => cs.VisibilityExpression.Contains(hardwareIdentifier))))
            {
                PopulateInMainChannelSettings(false);
                PopulateInChannelSettings(false);
            }
        }

        private void PopulateInMainChannelSettings(bool selectFirstSetting)
        {
            // Refills with main settings that have at least one supported child setting.
            InMainChannelSettings.Clear();

            var supportedSettings = UnitChannelGroup.InChannel.MainChannelSettings.Where(IsMainChannelSettingSupported);
            foreach (var setting in supportedSettings)
            {
                InMainChannelSettings.Add(setting);
            }

            // Lets an empty list clear the selection via FirstOrDefault returning null.
            _allowNullValues = true;

            if (selectFirstSetting)
            {
                InMainChannelSetting = InMainChannelSettings.FirstOrDefault();
            }
            else
            {
                // With no model selection the first entry is taken; otherwise the entry wrapping
                // the model's setting, or null if it was filtered out.
                InMainChannelSetting = (Channel.InMainChannelSetting == null ? InMainChannelSettings.FirstOrDefault() : InMainChannelSettings.FirstOrDefault(mcs => mcs.Model == Channel.InMainChannelSetting));
            }

            _allowNullValues = false;
            // Raised again because the setter returns early when the selection is unchanged, even
            // though the list was rebuilt.
            RaisePropertyChanged(() => InMainChannelSetting);
        }

        private void PopulateInChannelSettings(bool selectFirstSetting)
        {
            InChannelSettings.Clear();

            if (InMainChannelSetting != null)
            {
                var supportedSettings = InMainChannelSetting.ChannelSettings.Where(IsChannelSettingSupported);
                foreach (var setting in supportedSettings)
                {
                    InChannelSettings.Add(setting);
                }

                if (selectFirstSetting)
                {
                    InChannelSetting = InChannelSettings.FirstOrDefault();
                }
                else
                {
                    // If the model's setting is no longer supported, the first supported setting
                    // is selected instead.
                    var currentSetting = InChannelSettings.FirstOrDefault(cs => cs.Model == Channel.InChannelSetting);

                    InChannelSetting = (Channel.InChannelSetting == null || currentSetting == null
                        ? InChannelSettings.FirstOrDefault()
                        : currentSetting);
                }
            }
            else
            {
                // The setter accepts this null only while _allowNullValues is true, which is the
                // case when reached from the main setter during a main populate.
                InChannelSetting = null;
            }

            RaisePropertyChanged(() => InChannelSetting);
        }

        private void PopulateOutMainChannelSettings(bool selectFirstSetting)
        {
            OutMainChannelSettings.Clear();

            var supportedSettings = UnitChannelGroup.OutChannel.MainChannelSettings.Where(IsMainChannelSettingSupported);
            foreach (var setting in supportedSettings)
            {
                OutMainChannelSettings.Add(setting);
            }

            _allowNullValues = true;

            if (selectFirstSetting)
            {
                OutMainChannelSetting = OutMainChannelSettings.FirstOrDefault();
            }
            else
            {
                OutMainChannelSetting = (Channel.OutMainChannelSetting == null ? OutMainChannelSettings.FirstOrDefault() : OutMainChannelSettings.FirstOrDefault(mcs => mcs.Model == Channel.OutMainChannelSetting));
            }

            _allowNullValues = false;
            RaisePropertyChanged(() => OutMainChannelSetting);
        }

        private void PopulateOutChannelSettings(bool selectFirstSetting)
        {
            OutChannelSettings.Clear();

            if (OutMainChannelSetting != null)
            {
                var supportedSettings = OutMainChannelSetting.ChannelSettings.Where(IsChannelSettingSupported);
                foreach (var setting in supportedSettings)
                {
                    OutChannelSettings.Add(setting);
                }

                if (selectFirstSetting)
                {
                    OutChannelSetting = OutChannelSettings.FirstOrDefault();
                }
                else
                {
                    var currentSetting = OutChannelSettings.FirstOrDefault(cs => cs.Model == Channel.OutChannelSetting);

                    OutChannelSetting = (Channel.OutChannelSetting == null || currentSetting == null
                        ? OutChannelSettings.FirstOrDefault()
                        : currentSetting);
                }
            }
            else
            {
                OutChannelSetting = null;
            }

            RaisePropertyChanged(() => OutChannelSetting);
        }

        /// <summary>
        /// A main setting with no supported children, including one with no children at all, is
        /// excluded.
        /// </summary>
        private bool IsMainChannelSettingSupported(MainChannelSettingViewModel setting)
        {
            return setting.ChannelSettings.Any(IsChannelSettingSupported);
        }

        private bool IsChannelSettingSupported(ChannelSettingViewModel setting)
        {
            // The setting evaluates its own expression with this view model as context.
            return setting.EvaluateVisibilityExpression(this);
        }

        /// <summary>
        /// Values other than the three listed return an empty string.
        /// </summary>
        public static string GetChannelDirectionText(ChannelDirection direction)
        {
            switch (direction)
            {
                case ChannelDirection.Input: return EvveTra.Studio.ViewModels.Resources.CommonRes.InChannel;
                case ChannelDirection.Output: return EvveTra.Studio.ViewModels.Resources.CommonRes.OutChannel;
                case ChannelDirection.Both: return EvveTra.Studio.ViewModels.Resources.CommonRes.InOutChannel;
            }

            return string.Empty;
        }

        /// <summary>
        /// Input is checked first, so Input wins when both nodes are placed.
        /// </summary>
        private ChannelDirection? GetPlacedDirection()
        {
            if (InChannelNode.IsPlacedInSchema)
            {
                return ChannelDirection.Input;
            }
            if (OutChannelNode.IsPlacedInSchema)
            {
                return ChannelDirection.Output;
            }

            return null;
        }

        /// <summary>
        /// Disables repopulation so that restoring IsSupported does not trigger a rebuild. The old
        /// sub settings are copied to locals first because the main setters overwrite
        /// OldInChannelSetting and OldOutChannelSetting. Each main setter then selects its first
        /// sub setting, which the following line replaces with the saved one. A null old main
        /// setting is ignored because _allowNullValues is false here. PopulateSettings finally
        /// rebuilds the lists around the restored model selections.
        /// </summary>
        public void ResetSettingsAndChangedHardwareSupport()
        {
            RepopulateSettingsOnHardwareSupportChanged = false;
            if (ChangedHardwareSupport != null)
            {
                ChangedHardwareSupport.IsSupported = ChangedHardwareSupport.OldIsSupported;
            }
            var oldInChannelSetting = OldInChannelSetting;
            var oldOutChannelSetting = OldOutChannelSetting;
            InMainChannelSetting = OldInMainChannelSetting;
            InChannelSetting = oldInChannelSetting;
            OutMainChannelSetting = OldOutMainChannelSetting;
            OutChannelSetting = oldOutChannelSetting;
            RepopulateSettingsOnHardwareSupportChanged = true;
            PopulateSettings();
        }

        /// <summary>
        /// Detaches the group and tombstones the nodes and the proxy. Afterwards members that read
        /// the nodes, such as PlacedDirection, throw NullReferenceException.
        /// </summary>
        internal void Tombstone()
        {
            UnitChannelGroup = null;
            InChannelNode.Tombstone();
            InChannelNode = null;
            OutChannelNode.Tombstone();
            OutChannelNode = null;
            HardwareSupport.Tombstone();
            HardwareSupport = null;
        }

        internal void OnActiveDirectionChanged()
        {
            RaisePropertyChanged(() => PlacedDirection);
            RaisePropertyChanged(() => ActiveDirection);
            RaisePropertyChanged(() => DirectionText);
            RaisePropertyChanged(() => SubTitle);
            RaisePropertyChanged(() => IsPlacedInSchema);
            // Needs UnitChannelGroup and its Unit to be set, so it cannot run after Tombstone.
            UnitChannelGroup.Unit.Refresh();
        }

        public void ToggleConnectionChecking(bool toggle)
        {
            InChannelNode.IsConnectionCheckingEnabled = toggle;
            OutChannelNode.IsConnectionCheckingEnabled = toggle;
        }

        public void ToggleMainChannelSettingChangeHandling(bool toggle)
        {
            InChannelNode.ToggleMainChannelSettingChangeHandling(toggle);
            OutChannelNode.ToggleMainChannelSettingChangeHandling(toggle);
        }
    }
}
