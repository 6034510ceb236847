/*
 * Hosts the firmware manager view and opens a modal ComponentEditorWindow whenever the view model
 * asks to add, edit, copy or revise a component. The editor always works on a clone, and the clone
 * is written back through FirmwareManagerVm.SaveComponent. _componentEditor, ClonedComponent and
 * ComponentSaved hold the current dialog's state. They are shared by the dialog methods and by the
 * save callbacks the editor raises while it is open. Add, copy and revise share EditNewComponent,
 * which removes the component again if the dialog ends without a save. Double-clicks on the lists
 * run the matching edit command for the selected item.
 */
using EvveTra.Studio.Features.FirmwareManager;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for FirmwareManager.xaml
    /// </summary>
    public partial class FirmwareManager : UserControl
    {
        private ComponentEditorWindow _componentEditor;

        public FirmwareManager()
        {
            // Here DataContext is assigned after the handler is attached, so the subscriptions are
            // made when it is set.
            InitializeComponent();
            DataContextChanged += FirmwareManager_DataContextChanged;
        }

        /// <summary>
        /// This constructor subscribes to DataContextChanged before the DataContext is set, so the
        /// view model's component actions are handled here.
        /// </summary>
        public FirmwareManager(FirmwareManagerViewModel viewModel)
        {
            DataContextChanged += FirmwareManager_DataContextChanged;
            DataContext = viewModel;
            InitializeComponent();
        }

        private void FirmwareManager_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A direct cast: a context of any other type throws, and a null context skips the
            // subscriptions.
            FirmwareManagerVm = (FirmwareManagerViewModel)DataContext;
            if (FirmwareManagerVm == null)
            {
                return;
            }
            FirmwareManagerVm.AddComponentAction += firmwareManager_AddComponentAction;
            FirmwareManagerVm.EditComponentAction += firmwareManager_EditComponentAction;
            FirmwareManagerVm.CopyComponentAction += firmwareManager_CopyComponentAction;
            FirmwareManagerVm.ReviseComponentAction += firmwareManager_ReviseComponentAction;
        }

        private void firmwareManager_EditComponentAction(ComponentInfoViewModel component)
        {
            ClonedComponent = (ComponentInfoViewModel)component.Clone();

            // The editor view model receives both the original and the clone; only the clone is
            // saved.
            var componentEditorWindowVM = new ComponentEditorWindowViewModel(FirmwareManagerVm, component, ClonedComponent);
            _componentEditor = new ComponentEditorWindow(componentEditorWindowVM);
            componentEditorWindowVM.SaveComponentRequested += SaveComponent;
            componentEditorWindowVM.SaveComponentAndCloseRequested += componentEditorWindowVM_SaveComponentAndCloseRequested;

            // Blocks until the window closes; a true result saves the clone, and any other result
            // changes nothing here.
            bool? isOk = _componentEditor.ShowDialog();

            if(isOk.HasValue && isOk.Value)
            {
                FirmwareManagerVm.SaveComponent(ClonedComponent);
            }
        }

        void componentEditorWindowVM_SaveComponentAndCloseRequested()
        {
            FirmwareManagerVm.SaveComponent(ClonedComponent);
            ComponentSaved = true;
            // Closing without setting DialogResult makes ShowDialog return false, so
            // EditNewComponent relies on ComponentSaved being true to keep the component.
            _componentEditor.Close();
        }

        private void firmwareManager_ReviseComponentAction(ComponentInfoViewModel component)
        {
            EditNewComponent(component);
        }

        private void EditNewComponent(ComponentInfoViewModel component)
        {
            ClonedComponent = (ComponentInfoViewModel)component.Clone();

            var componentEditorWindowVM = new ComponentEditorWindowViewModel(FirmwareManagerVm, component, ClonedComponent);
            _componentEditor = new ComponentEditorWindow(componentEditorWindowVM);
            componentEditorWindowVM.SaveComponentRequested += SaveComponent;
            componentEditorWindowVM.SaveComponentAndCloseRequested += componentEditorWindowVM_SaveComponentAndCloseRequested;

            ComponentSaved = false;
            // A trace: the user saves, which sets ComponentSaved to true, then closes. ShowDialog
            // returns false and the component stays in the list.
            bool? isOk = _componentEditor.ShowDialog();

            // ComponentSaved is reset before the dialog, so only a save in this dialog keeps
            // the new component in the list.
            if (isOk.HasValue)
            {
                if(isOk.Value)
                {
                    FirmwareManagerVm.SaveComponent(ClonedComponent);
                }
                else if(!ComponentSaved)
                {
                    // The component was already placed in the selected firmware's list before the
                    // dialog opened, so an unsaved new component is taken out again.
                    FirmwareManagerVm.SelectedFirmware.Components.Remove(component);
                }
            }
        }

        private void firmwareManager_CopyComponentAction(ComponentInfoViewModel component)
        {
            EditNewComponent(component);
        }

        private void firmwareManager_AddComponentAction(ComponentInfoViewModel component)
        {
            EditNewComponent(component);
        }

        public void SaveComponent()
        {
            // Reads the view model of the editor opened last, so this is only valid while a dialog
            // created here exists.
            var componentEditorWindowVM = (ComponentEditorWindowViewModel)_componentEditor.DataContext;
            // On validation errors the clone is not saved and ComponentSaved is set back to false,
            // even after an earlier successful save.
            if (componentEditorWindowVM.ComponentEditor.HasError())
            {
                WpfMessageBox.Show(componentEditorWindowVM.ComponentEditor.ErrorString, ComponentEditorRes.ValidationErrorTitleText);
                ComponentSaved = false;
            }
            else
            {
                FirmwareManagerVm.SaveComponent(ClonedComponent);
                ComponentSaved = true;
            }
        }

        private void componentListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (FirmwareManagerViewModel)DataContext;
            if (viewModel.SelectedComponent != null)
            {
                viewModel.EditComponentCommand.Execute(viewModel.SelectedComponent);
            }
        }

        private void unitTypeListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (FirmwareManagerViewModel)DataContext;
            if (viewModel.SelectedUnitType != null)
            {
                viewModel.EditUnitTypeCommand.Execute(viewModel.SelectedUnitType);
            }
        }

        private void UnitTypeGroupListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (FirmwareManagerViewModel)DataContext;
            if (viewModel.SelectedUnitTypeGroup != null)
            {
                viewModel.EditUnitTypeGroupCommand.Execute(viewModel.SelectedUnitTypeGroup);
            }
        }

        /// <summary>
        /// Set on every data context change; the dialog methods and save callbacks depend on it.
        /// </summary>
        public FirmwareManagerViewModel FirmwareManagerVm { get; set; }
        /// <summary>
        /// Clone edited by the currently open editor; replaced each time a dialog opens.
        /// </summary>
        public ComponentInfoViewModel ClonedComponent { get; set; }
        /// <summary>
        /// True when the open editor saved successfully; read after a new component's dialog
        /// closes.
        /// </summary>
        public bool ComponentSaved { get; set; }

        private void StandardUnitListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Like the other double-click handlers, it does nothing when the list has no
            // selection.
            var viewModel = (FirmwareManagerViewModel)DataContext;
            if (viewModel.SelectedStandardUnit != null)
            {
                viewModel.EditStandardUnitCommand.Execute(viewModel.SelectedStandardUnit);
            }
        }
    }
}
