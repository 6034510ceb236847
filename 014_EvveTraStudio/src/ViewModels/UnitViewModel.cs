/*
 * Wraps a Unit model so the project explorer and schema designer can bind to it. Most editable
 * properties read and write straight through to the model and raise change notifications. The main
 * constructor builds the unit type, hardware-support, unit-node, channel-group and tooltip view
 * models in a fixed order, because later steps read what earlier ones created. Changes to the
 * name, the id, channel direction, hardware support or the master-structure property all end in
 * Refresh, which rebuilds the display name, model name, channel counts, subtitle and tooltip.
 * Tombstone undoes the handler wiring done at construction, and the nested StandardUnitOption and
 * ChannelGroup classes are owned by this view model.
 */
using EvveTra.Studio.Commands;
using EvveTra.Studio.Commands.StandardUnits;
using EvveTra.Studio.Core;
using EvveTra.Studio.Features.ProjectExplorer;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models.FirmwareManager;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using EvveTra.Wpf.Controls;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Windows.Data;
using System.Windows.Input;
using EvveTra.Infrastructure.Exceptions;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels;

public class UnitViewModel : InfrastructureViewModel
{
    private string _displayName;
    private string _subTitle;
    private string _modelName;
    private ObservableCollection<StandardUnitOption> _standardUnitOptions;
    private Unit _model;
    private UnitTypeViewModel _unitType;
    /// <summary>
    /// Supplied by the four-argument constructor and passed on to the unit node, channel groups and
    /// channels. The three-argument constructor passes null.
    /// </summary>
    private readonly Func<Connection, ConnectionViewModel> _getConnectionVm;
    private bool _enableUnitNameEdit;
    /// <summary>
    /// Disposed in Tombstone so the name and id handlers stop running.
    /// </summary>
    private IDisposable _propertyObserverHandle;
    private readonly bool _shouldHandleHardwareSupportChanges;

    public Guid Guid => Model.Guid;
    public ProjectViewModel Project { get; set; }
    public UnitNodeViewModel UnitNode { get; set; }
    public static string ModelNameLabel => CommonRes.Model;
    /// <summary>
    /// Computed through Project, so UserContextChanged raises its change notification by name.
    /// </summary>
    public IPrincipal CurrentPrincipal => Project?.UserContext.Principal;

    public UnitToolTipModel ToolTip { get; set; }

    public string DisplayName
    {
        get { return _displayName; }
        set { Set(() => DisplayName, ref _displayName, value); }
    }

    public string SubTitle
    {
        get { return _subTitle; }
        set { Set(() => SubTitle, ref _subTitle, value); }
    }

    public string ModelName
    {
        get { return _modelName; }
        set { Set(() => ModelName, ref _modelName, value); }
    }

    public ObservableCollection<ChannelGroup> ChannelGroups { get; set; }
    public CollectionViewSource ChannelGroupsView { get; set; }

    public ObservableCollection<StandardUnitOption> StandardUnitOptions
    {
        get { return _standardUnitOptions; }
        set { Set(() => StandardUnitOptions, ref _standardUnitOptions, value); }
    }

    public Unit Model
    {
        get { return _model; }
        set { Set(() => Model, ref _model, value); }
    }

    public UnitTypeViewModel UnitType
    {
        get { return _unitType; }
        set { Set(() => UnitType, ref _unitType, value); }
    }

    /// <summary>
    /// Upper bound that the Id setter enforces.
    /// </summary>
    private const byte MaxUnitId = 252;

    [UserProperty(Description = "Unit ID", IsReadOnly = false)]
    public byte Id
    {
        get { return _model.Id; }
        set
        {
            // Comparing against the model first means setting the same value raises no
            // notification.
            if (_model.Id == value) return;

            // Values above the bound are clamped rather than rejected. Setting 255 stores 252, and
            // when 252 is already stored it is written again and still raises a notification.
            if (value > MaxUnitId) _model.Id = MaxUnitId;
            else _model.Id = value;
            RaisePropertyChanged(() => Id);
        }
    }

    [UserProperty(Description = "Unit serial", IsReadOnly = false)]
    public uint Serial
    {
        get { return _model.Serial; }
        set
        {
            // Like the other pass-through properties, the value lives only in the model, and
            // PropertyChanged fires only on a real change.
            if (_model.Serial == value) return;
            _model.Serial = value;
            RaisePropertyChanged(() => Serial);
        }
    }

    [UserProperty(Description = "NMEA Address", IsReadOnly = true)]
    public byte NMEAAddress
    {
        get { return _model.NMEAAddress; }
        set
        {
            if (_model.NMEAAddress == value) return;
            _model.NMEAAddress = value;
            RaisePropertyChanged(() => NMEAAddress);
        }
    }

    [UserProperty(Description = "Variant Number", IsReadOnly = true)]
    public int? StandardUnitVariantNumber
    {
        get { return _model.StandardUnitVariantNumber; }
        set
        {
            if (_model.StandardUnitVariantNumber == value) return;
            _model.StandardUnitVariantNumber = value;
            RaisePropertyChanged(() => StandardUnitVariantNumber);
        }
    }
    
    public string StandardUnitModelName
    {
        get { return _model.StandardUnitModelName; }
        set {
            if (_model.StandardUnitModelName == value) return;
            _model.StandardUnitModelName = value;
            RaisePropertyChanged(() => StandardUnitModelName);
        }
    }

    [UserProperty(Description = "Requested NMEA Address", IsReadOnly = true)]
    public byte? RequestedNMEAAddress
    {
        get { return _model.RequestedNMEAAddress; }
        set
        {
            if (_model.RequestedNMEAAddress == value) return;
            _model.RequestedNMEAAddress = value;
            RaisePropertyChanged(() => RequestedNMEAAddress);
        }
    }

    [UserProperty(Description = "Unit name")]
    public string Name
    {
        get { return _model.Name; }
        set
        {
            if (_model.Name == value) return;
            _model.Name = value;
            RaisePropertyChanged(() => Name);
        }
    }

    public bool EnableUnitNameEdit
    {
        get { return _enableUnitNameEdit; }
        set { Set(() => EnableUnitNameEdit, ref _enableUnitNameEdit, value); }
    }

    public int NrOfInChannels { get; set; }
    public int NrOfOutChannels { get; set; }

    /// <summary>
    /// Stored on the model itself, so the expanded state of the tree node is kept with the unit
    /// data.
    /// </summary>
    public bool IsExpanded
    {
        get { return _model.IsExpandedInProjectExplorer; }
        set
        {
            if (_model.IsExpandedInProjectExplorer == value) return;
            _model.IsExpandedInProjectExplorer = value;
            RaisePropertyChanged(() => IsExpanded);
        }
    }

    public ViewModelCollectionProxy<HardwareTypeSupportViewModel, HardwareTypeSupport> HardwareSupport { get; set; }

    public bool IsProjectMaster => _model.IsProjectMaster;
    public bool IsProjectStandAloneMaster => _model.IsProjectStandAloneMaster;
    
    /// <summary>
    /// Creates an empty options collection so bindings never see null before
    /// ReloadStandardUnitOptions replaces it.
    /// </summary>
    public UnitViewModel()
    {
        StandardUnitOptions = new ObservableCollection<StandardUnitOption>();
        _shouldHandleHardwareSupportChanges = true;
    }

    /// <summary>
    /// The editMode flag is passed through as enableUnitNameEdit, with no connection view model
    /// factory.
    /// </summary>
    public UnitViewModel(Unit model, ProjectViewModel project, bool editMode = true)
        : this(model, project, editMode, null)
    {
    }

    public UnitViewModel(Unit model, ProjectViewModel project, bool enableUnitNameEdit, Func<Connection, ConnectionViewModel> getConnectionVm)
        : this()
    {
        Parent = project;
        Model = model.ThrowIfNull("Expected object to not be null.");
        // This subscription is removed in Tombstone.
        Model.NmeaAddressChanged += NmeaAddressChanged;
        Project = project;
        EnableUnitNameEdit = enableUnitNameEdit;
        _getConnectionVm = getConnectionVm;

        // Order matters. Hardware support and the unit node must exist before channel groups,
        // because each group reads Unit.HardwareSupport and subscribes to Unit.UnitNode. The
        // tooltip must exist before Refresh calls ToolTip.Refresh, and channel groups must exist
        // before the physical channel group is looked up.
        InitUnitType();
        InitHardwareSupport();
        InitUnitNode();
        InitPropertyObserver();
        InitChannelGroups();
        InitToolTip();
        ReloadStandardUnitOptions();
        MatchUnitToStandardUnitOnHardwareSupportChange();
        Refresh();
        RegisterMessages();
    }

    private void RegisterMessages()
    {
        // The standard-unit registration is queued on the dispatcher, so it takes effect only
        // after the constructor returns. A StandardUnitCreatedMessage sent before that point is
        // not received.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            Messenger.Register<StandardUnitCreatedMessage>(this, message =>
            {
                // A newly created standard unit may match this unit's type, so the option list is
                // rebuilt from firmware.
                ReloadStandardUnitOptions();
            }, false);

        }));

        Messenger.Register<UserContextChangedMessage>(this, message =>
        {
            UserContextChanged();
        }, false);
    }

    private void UserContextChanged()
    {
        RaisePropertyChanged("CurrentPrincipal");
    }

    public ChannelGroup GetPhysicalChannelsGroup()
    {
        // Single requires exactly one group with the physical-channels id. With none or with
        // duplicates it throws, and Refresh and the constructor both rely on it.
        return ChannelGroups.Single(cg => cg.ChannelGroupId == global::EvveTra.Studio.Model.ChannelGroup.WellKnownId.PhysicalChannels);
    }

    private void InitChannelGroups()
    {
        // Groups are wrapped and ordered by the sort index that each wrapper copies from its
        // channel group definition.
        ChannelGroups = new ObservableCollection<ChannelGroup>(Model.UnitChannelGroups.Select(cg => new ChannelGroup(cg, Project, this, _getConnectionVm)).OrderBy(ucg => ucg.SortOrderIndex));

        ChannelGroupsView = new CollectionViewSource { Source = ChannelGroups };
        // The filter hides groups whose IsVisible is false. The view does not re-filter on its
        // own, so ChannelGroupPropertyChanged refreshes it.
        ChannelGroupsView.Filter += FilterChannelGroup;

        foreach (var group in ChannelGroups)
        {
            group.PropertyChanged += ChannelGroupPropertyChanged;
        }
    }

    private void InitToolTip()
    {
        ToolTip = new UnitToolTipModel(this);
    }

    private static void FilterChannelGroup(object sender, FilterEventArgs args)
    {
        var channelGroup = (ChannelGroup) args.Item;
        args.Accepted = channelGroup.IsVisible;
    }

    private void ChannelGroupPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == "IsVisible") ChannelGroupsView.View.Refresh();
    }

    private void ReloadStandardUnitOptions()
    {
        // Keeps only standard units that are addable in projects and whose unit type id equals
        // this unit's type id. They are ordered by model name, then variant number.
        var standardUnitOptions = Model.UnitType.Firmware.StandardUnits
            .Where(su => su.AddableInProjects && su.Unit.UnitType.Id == Model.UnitType.Id)
            .OrderBy(su => su.ModelName)
            .ThenBy(su => su.VariantNumber)
            .Select(su => new StandardUnitOption(su, this));

        // Assigning a new collection, rather than mutating the old one, raises StandardUnitOptions
        // so bound lists pick up the replacement.
        StandardUnitOptions = new ObservableCollection<StandardUnitOption>(standardUnitOptions);
    }

    private void MatchUnitToStandardUnitOnHardwareSupportChange()
    {
        // Listens both to the unit's own hardware support and to that of each physical channel
        // present at this moment.
        HardwareSupport.CollectionItemPropertyChanged += HardwareSupportChanged;

        var physicalChannelGroup = GetPhysicalChannelsGroup();
        foreach (var channel in physicalChannelGroup.Channels)
        {
            channel.HardwareSupport.CollectionItemPropertyChanged += ChannelHardwareSupportChanged;
        }
    }

    private void ChannelHardwareSupportChanged(HardwareTypeSupportViewModel support, PropertyChangedEventArgs args)
    {
        if (_shouldHandleHardwareSupportChanges)
            HandleHardwareSupportChange();
    }

    private void HardwareSupportChanged(HardwareTypeSupportViewModel support, PropertyChangedEventArgs args)
    {
        // Unit-level changes are pushed down to every channel in every group before the unit is
        // rematched. Channel-level changes go straight to the rematch.
        if (!_shouldHandleHardwareSupportChanges) return;

        foreach (var channelGroup in ChannelGroups)
        {
            foreach (var channel in channelGroup.Channels)
            {
                channel.HandleUnitHardwareSupportChange(support.HardwareTypeId);
            }
        }

        HandleHardwareSupportChange();
    }

    /// <summary>
    /// Refresh runs last so the model name and subtitle are built after the matching command has
    /// run and the message has gone out.
    /// </summary>
    public void HandleHardwareSupportChange()
    {
        MatchUnitToStandardUnit();
        Messenger.Send(new UpdatedHardwareSupportMessage());
        Refresh();
    }

    private void MatchUnitToStandardUnit()
    {
        // Matches against the project's current firmware, and the command result is not used here.
        Command<MatchUnitToStandardUnitCommandResult>(new MatchUnitToStandardUnitCommand
        {
            Request = new MatchUnitToStandardUnitRequest
            {
                Unit = this,
                Firmware = Project.CurrentFirmware
            }
        });
    }

    private void InitPropertyObserver()
    {
        _propertyObserverHandle = PropertyObserverConfiguration<UnitViewModel>.Create(this)
            .RegisterHandler(x => x.Name, _ =>
            {
                // Once the name changes, editing it is switched off and the display text is
                // rebuilt.
                EnableUnitNameEdit = false;
                Refresh();
            })
            .RegisterHandler(x => x.Id, _ => Refresh())
            .BuildObserver();
    }

    private void InitUnitType()
    {
        // A model without a unit type leaves UnitType null.
        if (Model.UnitType != null)
            UnitType = new UnitTypeViewModel(Model.UnitType);
    }

    private void InitHardwareSupport()
    {
        // The proxy maps each view model back to its model and creates a view model for each
        // model.
        HardwareSupport = new ViewModelCollectionProxy<HardwareTypeSupportViewModel, HardwareTypeSupport>(Model.HardwareSupport, vm => vm.Model, model => new HardwareTypeSupportViewModel(model));
    }

    private void InitUnitNode()
    {
        // Needs Project to be set, because the node is built on the project's default schema
        // designer.
        UnitNode = new UnitNodeViewModel(Project.DefaultSchemaDesigner, this, _getConnectionVm);
        UnitNode.ComponentPropertyValueChanged += UnitComponentPropertyValueChanged;
        UnitNode.HardwareSupportChanged += UnitHardwareSupportChanged;
    }

    private const uint UnitControlLogicHardwareTypeId = 31;
    private void UnitHardwareSupportChanged(HardwareTypeSupportViewModel hardwareSupport)
    {
        // Only this one hardware type id triggers a refresh here. Channel groups listen to the
        // same event separately to re-evaluate their visibility.
        if (hardwareSupport.HardwareTypeId == UnitControlLogicHardwareTypeId && _shouldHandleHardwareSupportChanges)
            Refresh();
    }

    private const uint NmeaStructurePropertyId = 2;
    private void UnitComponentPropertyValueChanged(PropertyViewModel property)
    {
        // this is the enum for the master structure
        if (property.Info.Id == NmeaStructurePropertyId)
        {
            HandleMasterModulePropertyChange(property);
        }
    }

    /// <summary>
    /// Values of the master-structure property as read by HandleMasterModulePropertyChange.
    /// </summary>
    private const int MasterStructureSlave = 1;
    private const int MasterStructureNormal = 2;
    private const int MasterStructureStandAlone = 3;

    private void HandleMasterModulePropertyChange(PropertyViewModel property)
    {
        // The property value is converted to int and compared with the three structure constants.
        // Any other value skips every branch and only refreshes.
        var unitType = Convert.ToInt32(property.Value);
        if (unitType == MasterStructureNormal)
        {
            // This unit is set to be normal master, if there are others masters before, set those to be slaves.
            var masterUnit = Project.GetMasterUnit(this);

            if (masterUnit != null)
            {
                // When this unit is already the master, nothing changes apart from the final
                // refresh.
                if (masterUnit != this)
                {
                    // The check is limited to components that need this unit's type as master.
                    var checkCommand = new CheckForComponentsMissingRequiredMasterUnitCommand(Project, Array.Empty<ComponentNodeViewModel>())
                    {
                        MasterUnitTypes = new[] { UnitType.Model }
                    };
                    var result = this.Command(new CheckForComponentsMissingRequiredMasterUnitCommandHandler(checkCommand));

                    if (!result.IsValid)
                    {
                        Messenger.Send(new ProjectMasterUnitIsRequiredByComponentsInSchemaMessage(masterUnit, result));
                        // A failed check restores the previous structure value, so the unit is not
                        // promoted.
                        property.Value = property.OldValue;
                    }
                    else
                    {
                        // The master is there, replace with this
                        Command(new SwitchMasterUnitCommand(new SwitchMasterUnitRequest
                        {
                            Project = Project,
                            UnitToSetToMaster = this,
                            CurrentMasterUnit = masterUnit
                        }));

                        Project.NotifyOfChangedMasterUnit();
                    }
                }
            }
            else
            {
                // No master exists, set this as master.
                Project.NotifyOfChangedMasterUnit();
            }
        }
        else if (unitType == MasterStructureSlave)
        {
            // This unit is set to be a slave, try to see if there are any others masters in the design that requires one.
            var result = this.Command(new CheckForComponentsMissingRequiredMasterUnitCommandHandler(new CheckForComponentsMissingRequiredMasterUnitCommand(Project, Array.Empty<ComponentNodeViewModel>())));
            if (!result.IsValid)
            {
                var masterUnit = Project.GetMasterUnit(this);
                // The value is reverted only when this unit was itself the normal master.
                // Otherwise the user is warned and the slave setting stands.
                if ((masterUnit != null) && (masterUnit == this) && (Convert.ToInt32(property.OldValue) == MasterStructureNormal))
                {
                    Messenger.Send(new ProjectMasterUnitIsRequiredByComponentsInSchemaMessage(masterUnit, result));
                    // return master module back to what it was before
                    property.Value = property.OldValue;
                }
                else
                {
                    Messenger.Send(new ComponentsAreMissingRequiredMasterUnitMessage(result));
                }
            }

            // Runs whether or not the value was reverted above.
            Project.NotifyOfChangedMasterUnit();
        }
        else if (unitType == MasterStructureStandAlone)
        {
            // Stand-alone mode is allowed only when this is the project's only unit. With any
            // other unit present, the value is reverted and an error is shown.
            if (Project.Units.Any(u => u != this))
            {
                property.Value = property.OldValue;
                Messenger.Send(new ShowInvalidStandAloneMasterModeSelectionErrorMessage(this));
            }
            else
            {
                Messenger.Send(new ShowStandAloneMasterModeSelectionInfoMessage());
                Project.NotifyOfChangedMasterUnit();
            }
        }

        // Runs for every outcome, including reverted ones, so the master suffix in the display
        // name and the component toolbox both reflect the final state.
        Refresh();
        RefreshComponentToolbox();
    }

    private void RefreshComponentToolbox()
    {
        SendMessage(new RefreshComponentToolboxMessage());
    }

    public void OnMasterUnitAlreadySetErrorMessageDisplaying(UnitViewModel currentMasterUnit)
    {
        // Sends an alert that carries the unit currently acting as master.
        this.SendMessage(new ShowMasterUnitAlreadySetAlertMessage(currentMasterUnit));
    }

    /// <summary>
    /// The model can change its NMEA address without going through the setter, so the model event
    /// is forwarded as a property change for bindings.
    /// </summary>
    private void NmeaAddressChanged()
    {
        RaisePropertyChanged(() => NMEAAddress);
    }

    /// <summary>
    /// Hooked to every group's channels. A direction change alters the input and output counts
    /// shown in the subtitle.
    /// </summary>
    private void ChannelPropertyChanged(ViewModelBase channel, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Direction") Refresh();
    }

    internal void Refresh()
    {
        // The subtitle is built from the model name and the channel counts, so it must be set
        // after both.
        SetDisplayName();
        SetModelName();
        SetChannelCounts();
        SetSubTitle();
        ToolTip.Refresh();
    }

    public void SetDisplayName()
    {
        // Stand-alone master takes precedence over master. A master named Pump shows as Pump
        // followed by the parenthesised master label with no space between them, and a non-master
        // shows the bare name.
        DisplayName = Name +
                      (IsProjectStandAloneMaster ? "(" + CommonRes.StandAloneMaster + ")" : IsProjectMaster ? "(" + CommonRes.Master + ")" : "");
    }

    private void SetModelName()
    {
        // Units without a standard unit show the custom-model label.
        ModelName = Model.StandardUnit?.ModelName ?? CommonRes.CustomModelName;
    }

    private void SetChannelCounts()
    {
        var physicalChannels = GetPhysicalChannelsGroup().Channels.ToArray();
        // A channel whose direction is Both counts toward both totals. Two Input, one Output and
        // one Both channel give 3 in and 2 out. These properties raise no notification of their
        // own, so the subtitle carries them to the view.
        NrOfInChannels = physicalChannels.Count(c => c.ActiveDirection == ChannelDirection.Input || c.ActiveDirection == ChannelDirection.Both);
        NrOfOutChannels = physicalChannels.Count(c => c.ActiveDirection == ChannelDirection.Output || c.ActiveDirection == ChannelDirection.Both);
    }

    public void SetSubTitle()
    {
        SubTitle = $"{CommonRes.Id}: {Id} {CommonRes.InChannels}: {NrOfInChannels} {CommonRes.OutChannels}: {NrOfOutChannels} {ModelNameLabel}: {ModelName}";
    }

    internal void Tombstone()
    {
        // Unwinds the subscriptions and child objects set up in the constructor. Afterwards
        // Project, UnitNode and HardwareSupport are null, so members that use them must not be
        // called.
        _propertyObserverHandle.Dispose();
        Project = null;
        Model.NmeaAddressChanged -= NmeaAddressChanged;
        foreach (var group in ChannelGroups)
        {
            group.PropertyChanged -= ChannelGroupPropertyChanged;
            // Each group clears its back reference to this unit and tombstones its channels.
            group.Tombstone();
        }
        UnitNode.ComponentPropertyValueChanged -= UnitComponentPropertyValueChanged;
        UnitNode.HardwareSupportChanged -= UnitHardwareSupportChanged;
        UnitNode.Tombstone();
        UnitNode = null;
        HardwareSupport.Tombstone();
        HardwareSupport = null;
        ChannelGroupsView.Filter -= FilterChannelGroup;
    }

    public void ToggleConnectionChecking(bool toggle)
    {
        // Applies the flag to the unit node and to every channel of every group, hidden groups
        // included.
        UnitNode.IsConnectionCheckingEnabled = toggle;

        foreach (var channelGroup in ChannelGroups)
        {
            channelGroup.ToggleConnectionChecking(toggle);
        }
    }

    public IEnumerable<ChannelViewModel> GetAllChannels()
    {
        // Enumerated lazily over all groups, including those hidden by the view filter.
        return ChannelGroups.SelectMany(cg => cg.Channels);
    }

    /// <summary>
    /// Empty marker broadcast after each hardware-support rematch.
    /// </summary>
    public class UpdatedHardwareSupportMessage
    {
    }

    /// <summary>
    /// One selectable standard unit in the option list. Its command applies that standard unit to
    /// the owning unit.
    /// </summary>
    public class StandardUnitOption : InfrastructureViewModel
    {
        private readonly UnitViewModel _unit;

        public StandardUnit StandardUnit { get; set; }

        public string Title
        {
            get
            {
                // Falls back to the variant number when the model name is null or empty. Variant 4
                // with no model name shows as 4.
                if (string.IsNullOrEmpty(StandardUnit.ModelName))
                    return StandardUnit.VariantNumber.ToString();
                
                return StandardUnit.ModelName;
            }
        }

        public ICommand ChangeStandardUnitCommand { get; set; }

        public StandardUnitOption(StandardUnit standardUnit, UnitViewModel unit)
        {
            _unit = unit;
            StandardUnit = standardUnit;
            ChangeStandardUnitCommand = new RelayCommand(ChangeStandardUnit);
        }

        void ChangeStandardUnit()
        {
            // Runs the change command for the owning unit with this option's standard unit and
            // passes the messenger along to the handler.
            Command(new ChangeStandardUnitCommandHandler(new ChangeStandardUnitCommand()
            {
                Unit = _unit,
                StandardUnit = StandardUnit
            }, Messenger));
        }
    }

    /// <summary>
    /// Wraps one channel group of the unit. It exposes the group's channels, its in and out channel
    /// info, and a visibility flag derived from the unit's hardware support.
    /// </summary>
    public class ChannelGroup : InfrastructureViewModel
    {
        private bool _isVisible;
        private bool _isExpanded;
        private readonly UnitChannelGroup _model;
        private readonly ProjectViewModel _project;
        private readonly Func<Connection, ConnectionViewModel> _getConnectionVm;
        private readonly bool _shouldHandleHardwareSupportChange;

        public Guid ChannelGroupId { get; set; }
        public string Name { get; set; }
        public int SortOrderIndex { get; set; }
        public UnitViewModel Unit { get; set; }
        public ViewModelCollectionProxy<ChannelViewModel, Channel> Channels { get; private set; }
        public ChannelInfoViewModel InChannel { get; set; }
        public ChannelInfoViewModel OutChannel { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(() => IsVisible, ref _isVisible, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(() => IsExpanded, ref _isExpanded, value); }
        }

        public ChannelGroup(UnitChannelGroup model, ProjectViewModel project, UnitViewModel unit, Func<Connection, ConnectionViewModel> getConnectionVm)
        {
            Parent = unit;
            ChannelGroupId = model.ChannelGroupId;
            Name = model.ChannelGroup.Name;
            SortOrderIndex = model.ChannelGroup.SortOrderIndex;
            Unit = unit;
            _model = model;
            _project = project;
            _getConnectionVm = getConnectionVm;
            _shouldHandleHardwareSupportChange = true;
            // Set on the field directly, so construction raises no change notification for the
            // initial expanded state.
            _isExpanded = model.ChannelGroup.IsDefaultExpandedInProjectExplorer;

            // The info and channel steps read _project, so the fields above must be assigned
            // first. Visibility wiring reads Unit.UnitNode and Unit.HardwareSupport, which the
            // owning unit must already have created.
            InitInChannel();
            InitOutChannel();
            InitChannels();
            EvaluateVisibilityWhenNeeded();
            EvaluateVisibility();
        }

        private void EvaluateVisibilityWhenNeeded()
        {
            Unit.UnitNode.HardwareSupportChanged += UnitNodeOnHardwareSupportChanged;
        }

        private void UnitNodeOnHardwareSupportChanged(HardwareTypeSupportViewModel hardwareTypeSupport)
        {
            if (_shouldHandleHardwareSupportChange)
                HandleHardwareSupportChange();
        }

        public void HandleHardwareSupportChange()
        {
            EvaluateVisibility();
        }

        private void EvaluateVisibility()
        {
            // Visibility is recomputed from the group's visibility expression against the unit's
            // current hardware-support models. A change to IsVisible makes the owning unit refresh
            // its filtered view.
            IsVisible = ChannelGroupVisibilityEvaluator.EvaluateVisibility(_model.ChannelGroup.VisibilityExpression,
                Unit.HardwareSupport.Select(hws => hws.Model).ToArray());
        }

        private void InitInChannel()
        {
            InChannel = new ChannelInfoViewModel(_model.ChannelGroup.InChannel, _model.ChannelGroup.HardwareTypes, _project.CurrentFirmware);
        }

        private void InitOutChannel()
        {
            OutChannel = new ChannelInfoViewModel(_model.ChannelGroup.OutChannel, _model.ChannelGroup.HardwareTypes, _project.CurrentFirmware);
        }

        private void InitChannels()
        {
            Channels = new ViewModelCollectionProxy<ChannelViewModel, Channel>(_model.Channels, vm => vm.Channel,
                model => new ChannelViewModel(model, this, _project, _getConnectionVm));
            // Channel changes are reported to the owning unit, which refreshes when a channel's
            // direction changes.
            Channels.CollectionItemPropertyChanged += Unit.ChannelPropertyChanged;
        }

        public void Tombstone()
        {
            // The unit reference is cleared first, then the in and out info and each channel are
            // tombstoned.
            Unit = null;
            InChannel.Tombstone();
            OutChannel.Tombstone();
            foreach (var channel in Channels)
            {
                channel.Tombstone();
            }
        }

        public void ToggleConnectionChecking(bool toggle)
        {
            // Forwards the flag to every channel of this group.
            foreach (var channel in Channels)
            {
                channel.ToggleConnectionChecking(toggle);
            }
        }
    }
}
