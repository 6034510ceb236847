/*
 * Wraps a UnitTypeViewModel for editing and passes Id, MaxCountInProject and UnitComponent through
 * to it, raising change notifications only on real changes. Channel groups are kept as a separate
 * observable list of nested ChannelGroup items, mapped from UnitType.Model.ChannelGroups and
 * sorted by SortOrderIndex. On moves and removals the list position and each entity's
 * SortOrderIndex are kept in step. Each item holds a back-reference to this editor, which its
 * commands use. Windows are requested by sending messages, and the public constructor registers
 * for create and update messages that re-map the list.
 */
using AutoMapper;
using EvveTra.Studio.Commands.ChannelGroups;
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvveTra.Windows.Core.Commands;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Models.FirmwareManager;

public class UnitTypeEditorModel : InfrastructureViewModel
{
    /// <summary>
    /// Read lazily by the create command's CanExecute and by the Id uniqueness check, so it may be
    /// assigned after the commands are built.
    /// </summary>
    public FirmwareManagerViewModel FirmwareManager { get; set; }

    private UnitTypeViewModel _unitType;
    public UnitTypeViewModel UnitType
    {
        get => _unitType;

        set
        {
            Set(() => UnitType, ref _unitType, value);
        }
    }

    public bool IsMasterModeSettingsAccessible => UnitType.UnitHardwareTypes.Any(uht => uht.Id == HardwareType.WellKnownId.MasterModuleCapability);

    /// <summary>
    /// An unchanged value returns early, so the uniqueness check runs only on a real change. An id
    /// already used by a unit type of the selected firmware throws ArgumentException and leaves
    /// UnitType.Id untouched.
    /// </summary>
    public byte Id
    {
        get => UnitType.Id;

        set
        {
            if (UnitType.Id == value)
            {
                return;
            }

            if (UnitTypeIdIsAlreadyUsed(value))
            {
                throw new ArgumentException(UnitTypeEditorRes.IdAlreadyUsedErrorMessage);
            }

            UnitType.Id = value;

            RaisePropertyChanged(() => Id);
        }
    }

    public ushort? MaxCountInProject
    {
        get => UnitType.MaxCountInProject;

        set
        {
            // Nullable comparison: null against null counts as equal and returns without
            // notifying.
            if (UnitType.MaxCountInProject == value)
            {
                return;
            }

            UnitType.MaxCountInProject = value;
            RaisePropertyChanged(() => MaxCountInProject);
        }
    }

    public ComponentInfoViewModel UnitComponent
    {
        get => UnitType.UnitComponent;

        set
        {
            // Compares by reference, so a different instance with equal contents still replaces
            // the component and notifies.
            if (ReferenceEquals(UnitType.UnitComponent, value))
            {
                return;
            }

            UnitType.UnitComponent = value;

            RaisePropertyChanged(() => UnitComponent);
        }
    }

    private ObservableCollection<ChannelGroup> _channelGroups;
    public ObservableCollection<ChannelGroup> ChannelGroups
    {
        get => _channelGroups;

        set
        {
            Set(() => ChannelGroups, ref _channelGroups, value);
        }
    }

    /// <summary>
    /// Raised only by ShowUnitComponentEditor; with no subscriber the edit command does nothing.
    /// </summary>
    public event Action<ComponentInfoViewModel> ShowUnitComponentEditorRequested;

    public ICommand EditUnitTypeComponentCommand { get; set; }
    public ICommand ShowCreateChannelGroupWindowCommand { get; set; }
    public ICommand ShowEditChannelGroupWindowCommand { get; set; }

    public string ChannelGroupsTabHeaderText => UnitTypeEditorRes.ChannelGroupsTabHeaderText;
    public string ChannelGroupNameColumnHeader => CommonRes.Name;
    public string ChannelGroupNumberOfChannelsColumnHeader => UnitTypeEditorRes.NumberOfChannelsLabel;
    public string CreateNewChannelGroupButtonText => UnitTypeEditorRes.CreateNewChannelGroupButtonText;

    /// <summary>
    /// Only builds the commands; their lambdas read FirmwareManager when they run, not at
    /// construction.
    /// </summary>
    protected UnitTypeEditorModel()
    {
        CreateCommands();
    }

    public UnitTypeEditorModel(FirmwareManagerViewModel firmwareManager, UnitTypeViewModel unitType) : this()
    {
        // UnitType must be set before RefreshChannelGroups, which maps
        // UnitType.Model.ChannelGroups and reads UnitType.Firmware.
        UnitType = unitType;
        FirmwareManager = firmwareManager;

        RefreshChannelGroups();
        RefreshChannelGroupsWhenNeeded();
        RefreshSingleChannelGroupWhenNeeded();
    }

    private void CreateCommands()
    {
        EditUnitTypeComponentCommand = new RelayCommand(ShowUnitComponentEditor);
        // Enabled only while a firmware is selected and it is not published.
        ShowCreateChannelGroupWindowCommand =
            new RelayCommand(ShowCreateChannelGroupWindow, () => FirmwareManager.SelectedFirmware != null && !FirmwareManager.SelectedFirmware.Published);
        // The command parameter is the row's ChannelGroup; editing is allowed only when that
        // item's IsEditable is true.
        ShowEditChannelGroupWindowCommand =
            new RelayCommand<ChannelGroup>(ShowEditChannelGroupWindow, group => group.IsEditable);
    }

    private void ShowUnitComponentEditor()
    {
        if (ShowUnitComponentEditorRequested is null)
        {
            return;
        }

        // Update available hardware
        var component = UnitType.UnitComponent;
        // Refreshes the component's hardware list from the unit type's current hardware types
        // right before handing it to subscribers.
        component.AvailableHardware = UnitType.UnitHardwareTypes.ToList();
        ShowUnitComponentEditorRequested(component);
    }

    private void ShowCreateChannelGroupWindow()
    {
        Messenger.Send(new ShowCreateChannelGroupWindowMessage(this.UnitType.Model));
    }

    private void ShowEditChannelGroupWindow(ChannelGroup channelGroup)
    {
        Messenger.Send(new ShowEditChannelGroupWindowMessage(channelGroup.Id, UnitType.Model));
    }

    private void RefreshChannelGroups()
    {
        // Replaces the whole collection, so existing item instances are dropped. Sorting by
        // SortOrderIndex makes list position match the index, which MoveChannelGroup relies on.
        ChannelGroups = new ObservableCollection<ChannelGroup>(UnitType.Model.ChannelGroups.MapTo<ChannelGroup>().OrderBy(cg => cg.SortOrderIndex));

        foreach (var channelGroup in ChannelGroups)
        {
            // A group is removable only while the firmware is unpublished and the group is not the
            // well-known physical-channels group; in published firmware no group is removable.
            channelGroup.ShouldBeRemovable = !UnitType.Firmware.Published && channelGroup.Id != EvveTra.Studio.Model.ChannelGroup.WellKnownId.PhysicalChannels;
            // Back-reference used by the item's move and remove commands.
            channelGroup.EditorModel = this;
        }
    }

    private void RefreshSingleChannelGroupWhenNeeded()
    {
        // Recipient is this editor; each update maps the entity onto the existing matching item
        // instead of rebuilding the list.
        Messenger.Register<ChannelGroupUpdatedMessage>(this, message =>
        {
            RefreshChannelGroup(message.ChannelGroup);
        });
    }

    private void RefreshChannelGroup(EvveTra.Studio.Model.ChannelGroup entity)
    {
        // Single throws InvalidOperationException unless exactly one listed item has the entity's
        // id.
        var channelGroupToBeRefreshed = ChannelGroups.Single(cg => cg.Id == entity.Id);
        entity.MapPropertiesToInstance(channelGroupToBeRefreshed);
    }

    private void RefreshChannelGroupsWhenNeeded()
    {
        // Any creation message rebuilds the entire list, which also resets ShouldBeRemovable and
        // EditorModel on every item.
        Messenger.Register<Commands.ChannelGroups.ChannelGroupCreatedMessage>(this, message =>
        {
            RefreshChannelGroups();
        });
    }

    private bool UnitTypeIdIsAlreadyUsed(byte unitTypeId)
    {
        // Checks against the manager's selected firmware, not UnitType.Firmware.
        return FirmwareManager.SelectedFirmware.UnitTypes.Any(ut => ut.Id == unitTypeId);
    }

    /// <summary>
    /// Row item for one channel group. Its commands call back into EditorModel, which must be set
    /// before they run.
    /// </summary>
    public class ChannelGroup : InfrastructureViewModel
    {
        public Guid Id { get; set; }
        public UnitTypeEditorModel EditorModel { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set => Set(() => Name, ref _name, value);
        }

        private int _numberOfChannels;

        public int NumberOfChannels
        {
            get => _numberOfChannels;
            set => Set(() => NumberOfChannels, ref _numberOfChannels, value);
        }

        private int _sortOrderIndex;

        public int SortOrderIndex
        {
            get => _sortOrderIndex;
            set => Set(() => SortOrderIndex, ref _sortOrderIndex, value);
        }

        public bool ShouldBeRemovable { get; set; }

        /// <summary>
        /// A new RelayCommand is built on every get. ShouldBeRemovable is a plain auto-property, so
        /// changing it raises no notification.
        /// </summary>
        public ICommand RemoveChannelGroupCommand { get => new RelayCommand(RemoveChannelGroup, () => ShouldBeRemovable); }

        /// <summary>
        /// Index 0 is the top row, so it cannot move up.
        /// </summary>
        public bool ShouldBeMoveUpable => SortOrderIndex > 0;

        public ICommand MoveUpChannelGroupCommand { get => new RelayCommand(MoveUpChannelGroup, () => ShouldBeMoveUpable); }

        private void MoveUpChannelGroup()
        {
            EditorModel.MoveUpChannelGroup(Id);
        }

        public ICommand MoveDownChannelGroupCommand
        {
            // Enabled unless this item shares the last item's index; with indexes 0, 1, 2 the item
            // at 2 cannot move down.
            get => new RelayCommand(MoveDownChannelGroup, () => EditorModel.ChannelGroups.Any() && EditorModel.ChannelGroups.Last().SortOrderIndex != SortOrderIndex);
        }

        private void MoveDownChannelGroup()
        {
            EditorModel.MoveDownChannelGroup(Id);
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get => _isEditable;
            set => Set(() => IsEditable, ref _isEditable, value);
        }
        public static string EditChannelGroupButtonText => CommonRes.Edit;

        private string _abbreviation;
        public string Abbreviation { get => _abbreviation; set => Set(() => Abbreviation, ref _abbreviation, value); }

        private void RemoveChannelGroup()
        {
            // Sends the matching item from the editor's list in a message; the removal itself is
            // done by UnitTypeEditorModel.RemoveChannelGroup.
            var channelGroups = EditorModel.ChannelGroups;
            var channelGroupToBeRemoved = channelGroups.Single(cg => cg.Id == Id);

            Messenger.Send(new ShowRemoveChannelGroupWindowMessage(channelGroupToBeRemoved));
        }
    }

    public class MockChannelGroup : ChannelGroup
    {
    }

    public void RemoveChannelGroup(ChannelGroup channelGroup)
    {
        // Removes the entity first, then the row, and then reindexes. Removing index 1 from 0, 1,
        // 2 turns the former 2 into 1 in both the row and its entity.
        var channelGroupToBeRemoved = UnitType.Model.ChannelGroups.Single(x => x.Id == channelGroup.Id);
        UnitType.Model.ChannelGroups.Remove(channelGroupToBeRemoved);
        ChannelGroups.Remove(channelGroup);

        UpdateChannelGroupIndex();

        Messenger.Send(new ChannelGroupRemovedMessage());
    }

    public class ShowCreateChannelGroupWindowMessage
    {
        /// <summary>
        /// Carries the underlying UnitType entity, not the view model.
        /// </summary>
        public UnitType UnitType { get; set; }

        public ShowCreateChannelGroupWindowMessage(UnitType unitType)
        {
            UnitType = unitType;
        }
    }

    public class ShowEditChannelGroupWindowMessage
    {
        public UnitType UnitType { get; set; }
        /// <summary>
        /// Only the group's id is sent, not the row item.
        /// </summary>
        public Guid ChannelGroupId { get; set; }


        public ShowEditChannelGroupWindowMessage(Guid channelGroupId, UnitType unitType)
        {
            ChannelGroupId = channelGroupId;
            UnitType = unitType;
        }
    }

    public class ShowRemoveChannelGroupWindowMessage
    {
        /// <summary>
        /// Carries the row item itself rather than its id.
        /// </summary>
        public ChannelGroup ChannelGroup { get; set; }

        public ShowRemoveChannelGroupWindowMessage(ChannelGroup channelGroup)
        {
            ChannelGroup = channelGroup;
        }
    }

    public void MoveDownChannelGroup(Guid channelGroupId)
    {
        var channelGroups = ChannelGroups;
        var channelGroupToMove = channelGroups.Single(cg => cg.Id == channelGroupId);

        // Steps +1; MoveUpChannelGroup does the same with -1.
        MoveChannelGroup(channelGroupToMove, 1);
    }

    private void MoveUpChannelGroup(Guid channelGroupId)
    {
        var channelGroups = ChannelGroups;
        var channelGroupToMove = channelGroups.Single(cg => cg.Id == channelGroupId);

        MoveChannelGroup(channelGroupToMove, -1);
    }

    private void MoveChannelGroup(ChannelGroup channelGroupToMove, int steps)
    {
        // Uses SortOrderIndex as the list position, which refresh and UpdateChannelGroupIndex keep
        // equal. There is no bounds check here; the commands' CanExecute keeps the top row from
        // moving up and the last row from moving down. Example: the item at 1 moved by -1 is
        // removed at 1 and inserted at 0, and reindexing then gives it 0 and the old first item 1.
        var index = channelGroupToMove.SortOrderIndex;
        var newIndex = index + steps;

        ChannelGroups.RemoveAt(index);
        ChannelGroups.Insert(newIndex, channelGroupToMove);

        UpdateChannelGroupIndex();
    }

    public void UpdateChannelGroupIndex()
    {
        // Walks the list in order, assigning 0, 1, 2 and so on. Only items whose index differs are
        // updated, and each change is written both to the row and to its matching entity in
        // UnitType.Model.ChannelGroups.
        ushort index = 0;
        foreach (var channelGroup in ChannelGroups)
        {
            if (channelGroup.SortOrderIndex != index)
            {
                channelGroup.SortOrderIndex = index;
                var channelGroupEntity = UnitType.Model.ChannelGroups.Single(x => x.Id == channelGroup.Id);
                channelGroupEntity.SortOrderIndex = index;
            }
            index++;
        }
    }
}
