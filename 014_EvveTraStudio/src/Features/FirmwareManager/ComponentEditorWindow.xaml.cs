/*
 * Code-behind for the component editor window, together with a view model preloaded with fixed
 * sample data. The window uses the given view model as its DataContext and handles its three group
 * requests. Add and edit each open a modal ComponentGroupEditorWindow owned by this window. Remove
 * asks for confirmation, deletes the group, moves the group's components to the first remaining
 * group and resets the editor's selected group. MockComponentEditorViewModel builds a current
 * firmware, version 2.0.0, and an older firmware, version 1.0.0, that share one component, then
 * calls Init.
 */
using System.Linq;
using EvveTra.Studio.Dialogs;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.ComponentGroupEditorWindow;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Features.FirmwareManager
{
    public partial class ComponentEditorWindow : InfrastructureWindow
    {
        public ComponentEditorWindowViewModel ViewModel { get; }

        public ComponentEditorWindow(ComponentEditorWindowViewModel viewModel)
        {
            // DataContext is set before InitializeComponent, so bindings created while the window
            // loads resolve against the view model straight away.
            DataContext = viewModel;
            InitializeComponent();
            viewModel.AddComponentGroupRequested += viewModel_AddComponentGroupRequested;
            viewModel.EditComponentGroupRequested += viewModel_EditComponentGroupRequested;
            viewModel.RemoveComponentGroupRequested += viewModel_RemoveComponentGroupRequested;
            ViewModel = viewModel;
        }

        private void viewModel_RemoveComponentGroupRequested(ComponentInfoGroupViewModel componentGroup, FirmwareViewModel firmware)
        {
            var result = WpfMessageBox.Show(
                string.Format(ComponentEditorRes.ConfirmComponentGroupRemovalDialogText, componentGroup.Name),
                ComponentEditorRes.ConfirmComponentGroupRemovalDialogTitle,
                WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Warning,
                WpfMessageBoxResult.Yes);

            if (result == WpfMessageBoxResult.Yes)
            {
                // Single throws unless exactly one group in the firmware has this Id.
                var removedGroup = firmware.ComponentGroups.Single(cg => cg.Id == componentGroup.Id);
                firmware.ComponentGroups.Remove(removedGroup);
                // Components whose group had the removed Id are moved to whichever group is now
                // first. This needs at least one group to remain, because First throws on an empty
                // collection.
                foreach (var component in firmware.Components.Where(c => c.Group.Id == componentGroup.Id))
                {
                    component.Group = firmware.ComponentGroups.First();
                }

                // Points the editor at a group that still exists. A null ComponentEditor throws
                // here.
                ViewModel.ComponentEditor!.ComponentGroup = firmware.ComponentGroups.First();
            }

        }

        private void viewModel_EditComponentGroupRequested(ComponentGroupEditorWindowViewModel viewModel)
        {
            // ShowDialog blocks until the group editor closes. Setting Owner keeps the dialog tied
            // to this window.
            var dialog = new ComponentGroupEditorWindow(viewModel) {Owner = this};
            dialog.ShowDialog();
        }

        private void viewModel_AddComponentGroupRequested(ComponentGroupEditorWindowViewModel viewModel)
        {
            var dialog = new ComponentGroupEditorWindow(viewModel) {Owner = this };
            dialog.ShowDialog();
        }
    }

    public class MockComponentEditorViewModel : ComponentEditorViewModel
    {
        public MockComponentEditorViewModel()
        {
            {
                var firmware = new Firmware { Version = "2.0.0" };
                byte start = 1;
                // Non-master unit types get Ids 1 to 4.
                var nonMasterUnitTypes = Enumerable.Range((int)start, 4).Select(id => GetNonMasterUnitType(id, firmware)).ToArray();
                // The next Id after the highest non-master Id: 4 + 1 = 5.
                start = (byte)(nonMasterUnitTypes.Max(ut => ut.Id) + 1);
                // Master unit types get Ids 5 to 8, so the two sets never overlap.
                var masterUnitTypes = Enumerable.Range(start, 4).Select(id => GetMasterUnitType(id, firmware)).ToArray();
                firmware.UnitTypes.AddRange(nonMasterUnitTypes);
                firmware.UnitTypes.AddRange(masterUnitTypes);

                // Group Id 123 and component Id 312 are repeated in GetOldFirmware, so both
                // firmware versions contain the same component at different revisions, 2 here and
                // 1 there.
                var group = new ComponentInfoGroup("Komponentgruppen", firmware) { Id = 123 };
                firmware.ComponentGroups.Add(group);
                var component = new ComponentInfo(group)
                    {
                        Id = 312,
                        Name = "Komponenten",
                        ShortForm = "KOMP",
                        Description = "Beskrivningen",
                        RequiredMasterUnitTypeIds = masterUnitTypes.Take(3).Select(ut => ut.Id).ToList(),
                        Revision = 2
                    };
                firmware.Components.Add(component);

                var currentFirmware = new FirmwareViewModel(firmware);
                var componentToEdit = currentFirmware.Components.First();
                // Marks the sample component as existing rather than newly created.
                componentToEdit.IsNewComponent = false;

                // Original and current component are the same object, so the editor starts with no
                // differences between them.
                OriginalComponent = componentToEdit;
                CurrentComponent = componentToEdit;
                CurrentFirmware = currentFirmware;

                var oldFirmware = GetOldFirmware();

                // The proxy wraps an empty model list with view-model and model mapping functions.
                // The collection initializer then adds the current and old firmware in that order.
                FirmwareManagerViewModel.Firmwares = new ViewModelCollectionProxy<FirmwareViewModel, Firmware>(
                    new System.Collections.Generic.List<Firmware>(), 
                    vm => vm.firmware,
                    model => new FirmwareViewModel(model))
                { currentFirmware, oldFirmware };
            }

            // Init runs only after every sample property above has been assigned.
            Init();
        }

        /// <summary>
        /// Builds the older firmware, with one group and one component at revision 1, that the
        /// current component can be compared with.
        /// </summary>
        static FirmwareViewModel GetOldFirmware()
        {
            var firmware = new Firmware { Version = "1.0.0" };
            var group = new ComponentInfoGroup("Komponentgruppen", firmware) { Id = 123 };
            firmware.ComponentGroups.Add(group);
            var component = new ComponentInfo(group)
            {
                Id = 312,
                Name = "Komponenten",
                ShortForm = "KOMP",
                Description = "Beskrivningen",
                Revision = 1
            };
            firmware.Components.Add(component);
            return new FirmwareViewModel(firmware);
        }

        static UnitType GetNonMasterUnitType(int id, Firmware firmware)
        {
            // The int id is cast to byte, which holds the values 1 to 8 used here. Each non-master
            // type gets two hardware types.
            var unitType = new UnitType($"Icke-masterenheten {id}", "Inkomponent", "IN", "Utkomponent", "UT", "Enhetskomponent", "ENHET", firmware) { Id = (byte)id };
            unitType.UnitHardwareTypes.Add(new HardwareType { Id = 30, Name = "Ej master-kapabilitet #1" });
            unitType.UnitHardwareTypes.Add(new HardwareType { Id = 32, Name = "Ej master-kapabilitet #2" });
            return unitType;
        }

        static UnitType GetMasterUnitType(int id, Firmware firmware)
        {
            // Master types use the same component names as non-master types and differ only in
            // name and hardware types.
            var unitType = new UnitType($"Masterenheten {id}", "Inkomponent", "IN", "Utkomponent", "UT", "Enhetskomponent", "ENHET", firmware) { Id = (byte)id };
            unitType.UnitHardwareTypes.Add(new HardwareType { Id = 31, Name = "Master-kapabilitet" });
            unitType.UnitHardwareTypes.Add(new HardwareType { Id = 12345, Name = "Ej master-kapabilitet" });
            return unitType;
        }
    }
}
