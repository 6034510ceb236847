/*
 * Edits the name of a component group for a firmware. When built with an existing group, it starts
 * from that group's name, and its update command renames the group. The create command instead
 * makes a new group from the entered name, adds it to the firmware's groups and selects it in the
 * component editor. Each command raises its own event when it finishes, and callers can subscribe
 * to these events.
 */
using System;
using EvveTra.Studio.Features.FirmwareManager;
using EvveTra.Studio.Model;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels.ComponentGroupEditorWindow
{
    public class ComponentGroupEditorWindowViewModel : ViewModelBase
    {
        private string _componentGroupName;

        public FirmwareViewModel Firmware { get; }
        public ComponentEditorViewModel ComponentEditor { get; }
        public ComponentInfoGroupViewModel ComponentGroup { get; }

        public System.Windows.Input.ICommand CreateComponentGroupCommand { get; set; }
        public System.Windows.Input.ICommand UpdateComponentGroupCommand { get; set; }

        public string ComponentGroupName
        {
            get => _componentGroupName;
            set => Set(() => ComponentGroupName, ref _componentGroupName, value);
        }

        public ComponentGroupEditorWindowViewModel(FirmwareViewModel firmware, ComponentEditorViewModel componentEditor, ComponentInfoGroupViewModel componentGroup = null)
        {
            Firmware = firmware;
            ComponentEditor = componentEditor;

            // Without a group, ComponentGroup stays null, which disables the update command. The
            // name also starts empty, which disables create until a name is entered.
            if (componentGroup != null)
            {
                ComponentGroup = componentGroup;
                ComponentGroupName = componentGroup.Name;
            }

            CreateCommands();
        }

        void CreateCommands()
        {
            // Create needs a non-empty name. Update only needs an existing group, so it can write
            // an empty name.
            CreateComponentGroupCommand = new EvveTra.Windows.Core.Commands.RelayCommand(CreateComponentGroup, () => !string.IsNullOrEmpty(ComponentGroupName));
            UpdateComponentGroupCommand = new EvveTra.Windows.Core.Commands.RelayCommand(UpdateComponentGroup, () => ComponentGroup != null);
        }

        void CreateComponentGroup()
        {
            var componentGroup = new ComponentInfoGroupViewModel(new ComponentInfoGroup(ComponentGroupName, Firmware.firmware));
            Firmware.ComponentGroups.Add(componentGroup);
            // Makes the new group the editor's current group as soon as it is added to the
            // firmware.
            ComponentEditor.ComponentGroup = componentGroup;

            OnComponentGroupCreated();
        }

        void UpdateComponentGroup()
        {
            ComponentGroup.Name = ComponentGroupName;
            OnComponentGroupUpdated();
        }

        public event Action ComponentGroupCreated;

        void OnComponentGroupCreated()
        {
            ComponentGroupCreated?.Invoke();
        }

        public event Action ComponentGroupUpdated;

        void OnComponentGroupUpdated()
        {
            ComponentGroupUpdated?.Invoke();
        }
    }
}
