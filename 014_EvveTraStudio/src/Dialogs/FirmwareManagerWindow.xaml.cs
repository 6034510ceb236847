/*
 * Hosts the firmware manager view model and carries out the UI side of its requests. The
 * constructor subscribes one handler to each view-model event. Each handler shows a confirmation
 * box, a save-file dialog or a modal editor, and calls back into the view model only when the user
 * agrees. Editing happens on a clone supplied with the event, and the clone replaces the selected
 * item only when the editor returns true. The create and copy flows leave the new item in the
 * firmware list while editing and remove it when the editor returns false.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Features.ProjectExplorer;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Models.FirmwareManager;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Dialogs
{
    public partial class FirmwareManagerWindow
    {
        /// <summary>
        /// The view model passed to the constructor; the handlers read SelectedFirmware and
        /// SelectedFirmwareBundle from it and call its Remove, Replace, Add, Export and Publish
        /// methods.
        /// </summary>
        public FirmwareManagerViewModel FirmwareManager { get; }

        /// <summary>
        /// 	Create a new <see cref="FirmwareManagerWindow" />.
        /// 	Set the DataContext of the manager control to the given <see cref="FirmwareManagerViewModel" />.
        /// 	Request the window to close when the view model requests it.
        ///     Open the matching editors and confirmations when the view model requests them.
        /// </summary>
        /// <param name="firmwareManager"></param>
        public FirmwareManagerWindow(FirmwareManagerViewModel firmwareManager)
        {
            InitializeComponent();

            FirmwareManager = firmwareManager;

            // Only the Manager control gets the view model as its DataContext, not the whole
            // window.
            Manager.DataContext = FirmwareManager;

            // Each handler is attached once per window instance; the view model raises these
            // events, and the window supplies dialogs and confirmations.
            FirmwareManager.SaveAndCloseButtonClicked +=
                viewModel_SaveAndCloseButtonClicked;

            FirmwareManager.CancelButtonClicked +=
                viewModel_CancelButtonClicked;

            FirmwareManager.CreateUnitType +=
                viewModel_CreateUnitType;

            FirmwareManager.EditUnitType += FirmwareManager_EditUnitType;

            FirmwareManager.CopyUnitType += FirmwareManager_CopyUnitType;

            FirmwareManager.PublishSelectedFirmwareEvent += FirmwareManager_PublishSelectedFirmwareEvent;

            FirmwareManager.RemoveFirmwareEvent += FirmwareManager_DeleteFirmwareEvent;

            FirmwareManager.ExportFirmwareEvent += FirmwareManager_ExportFirmwareEvent;

            FirmwareManager.RemoveComponentEvent += FirmwareManager_RemoveComponentEvent;

            FirmwareManager.RemoveUnitTypeEvent += FirmwareManager_RemoveUnitTypeEvent;

            FirmwareManager.RemoveUnitTypeGroupEvent += FirmwareManager_RemoveUnitTypeGroupEvent;

            FirmwareManager.EditUnitTypeGroup += FirmwareManager_EditUnitTypeGroup;

            FirmwareManager.CreateUnitTypeGroup += FirmwareManager_CreateUnitTypeGroup;

            FirmwareManager.RemoveStandardUnitRequested += FirmwareManager_RemoveStandardUnitRequested;

            FirmwareManager.EditStandardUnitRequested += FirmwareManager_EditStandardUnitRequested;
        }

        private void FirmwareManager_ExportFirmwareEvent(FirmwareBundle bundle)
        {
            // This is the Windows Forms SaveFileDialog, so its result is compared with the Windows
            // Forms DialogResult. The suggested file name comes from the bundle's version.
            var dialog = new SaveFileDialog
            {
                AutoUpgradeEnabled = true,
                DefaultExt = ".efp",
                Filter = "EvveTra Firmware Package (*.efp)|*.efp",
                FileName = FirmwareBundle.GetDefaultBundleName(bundle.Version)
            };

            var answer = dialog.ShowDialog();
            // Cancelling the dialog exports nothing.
            if (answer == System.Windows.Forms.DialogResult.OK)
            {
                // An export failure becomes a stop-icon message box with the exception text
                // appended, so the exception does not escape the event handler.
                try
                {
                    FirmwareManager.ExportFirmware(bundle, dialog.FileName);
                }
                catch (Exception e)
                {
                    WpfMessageBox.Show("Failed to export firmware. " + e.Message,
                        FirmwareManagerRes.ExportButtonText, WpfMessageBoxButton.OK, WpfMessageBoxImage.Stop);
                }
            }
        }

        private void FirmwareManager_EditStandardUnitRequested(StandardUnitViewModel standardUnit)
        {

            // The standard unit, the selected firmware and the export service are bundled together
            // and mapped to the EditStandardUnitModel that the editor window takes.
            var model = new EditStandardUnitData()
            {
                StandardUnit = standardUnit,
                Firmware = FirmwareManager.SelectedFirmware,
                FirmwareExportService = FirmwareManager.FirmwareExportService
            };

            var mappedModel = AutoMapperHelper.MapTo<EditStandardUnitModel>(model);

            // Owner keeps the editor tied to this window; the value returned by ShowDialog is not
            // used.
            var window = new EditStandardUnitWindow(mappedModel) { Owner = this };

            window.ShowDialog();

        }

        private void FirmwareManager_RemoveStandardUnitRequested(StandardUnitViewModel suvm)
        {
            // Confirm removal
            var message = string.Format(FirmwareManagerRes.ConfirmRemoveStandardUnitDialogText, suvm.DisplayName);
            // The default result is No, so only an explicit Yes removes the standard unit; the
            // same confirm-then-remove pattern is used in the handlers below.
            var result = WpfMessageBox.Show(message, FirmwareManagerRes.ConfirmRemoveStandardUnitDialogTitle,
                WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                FirmwareManager.RemoveStandardUnit(suvm);
        }

        private void FirmwareManager_RemoveUnitTypeEvent(UnitTypeViewModel unitType)
        {
            // Confirm removal
            var message = string.Format(FirmwareManagerRes.ConfirmRemoveUnitTypeDialogText, unitType.Name);
            var result = WpfMessageBox.Show(message, FirmwareManagerRes.ConfirmRemoveUnitTypeDialogTitle,
                WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                FirmwareManager.RemoveUnitType(unitType);
        }

        private void FirmwareManager_RemoveComponentEvent(ComponentInfoViewModel component)
        {
            // Confirm removal
            var message = string.Format(FirmwareManagerRes.ConfirmRemoveComponentDialogText, component.Name, component.Revision);
            var result = WpfMessageBox.Show(message, FirmwareManagerRes.ConfirmRemoveComponentDialogTitle,
                WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                FirmwareManager.RemoveComponent(component);
        }

        void FirmwareManager_RemoveUnitTypeGroupEvent(UnitTypeGroupViewModel unitTypeGroup)
        {
            // Confirm removal
            var message = string.Format(FirmwareManagerRes.ConfirmRemoveUnitTypeGroupDialogText, unitTypeGroup.Name);
            var result = WpfMessageBox.Show(message, FirmwareManagerRes.ConfirmRemoveUnitTypeDialogText,
                WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

            if (result == WpfMessageBoxResult.Yes)
                FirmwareManager.RemoveUnitTypeGroup(unitTypeGroup);
        }


        /// <summary>
        /// The confirmation text identifies the bundle by its Description, while export and publish
        /// use its Version.
        /// </summary>
        private void FirmwareManager_DeleteFirmwareEvent(FirmwareBundle bundle)
        {
            // Confirm removal
            var message = string.Format(FirmwareManagerRes.ConfirmRemoveFirmwareDialogText,
                bundle.Description);
            var result = WpfMessageBox.Show(message, FirmwareManagerRes.ConfirmRemoveFirmwareDialogTitle, WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Question, WpfMessageBoxResult.No);
            if (result == WpfMessageBoxResult.Yes)
                FirmwareManager.RemoveFirmware(bundle);
        }

        /// <summary>
        /// async void is required by the event signature. Because of that, a failure from the
        /// awaited publish must be caught here, or it would be rethrown on the UI context.
        /// </summary>
        private async void FirmwareManager_PublishSelectedFirmwareEvent(ReleaseType releaseType)
        {
            // Confirm publishing
            var message = string.Format(FirmwareManagerRes.ConfirmPublishDialogText,
                FirmwareManager.SelectedFirmwareBundle.Version, releaseType.GetDescription());
            // The prompt names the selected bundle's version and the release type's description
            // text.
            var result = WpfMessageBox.Show(message, FirmwareManagerRes.ConfirmPublishDialogTitle, WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Question, WpfMessageBoxResult.No);
            if (result == WpfMessageBoxResult.Yes)
            {
                try
                {
                    await FirmwareManager.PublishSelectedFirmware(releaseType);
                }
                catch (Exception e)
                {
                    WpfMessageBox.Show("Failed to publish firmware. " + e.Message, FirmwareManagerRes.ExportButtonText,
                        WpfMessageBoxButton.OK, WpfMessageBoxImage.Stop);
                }
            }
        }

        /// <summary>
        /// The editor works only on the clone. A true result swaps the clone in through
        /// ReplaceSelectedUnitType, and any other result discards the edits and leaves the original
        /// untouched.
        /// </summary>
        private void FirmwareManager_EditUnitType(UnitTypeViewModel originalUnitType, UnitTypeViewModel clonedUnitType)
        {
            var editor = new UnitTypeEditorWindow(new UnitTypeEditorModel(FirmwareManager, clonedUnitType));
            var result = editor.ShowDialog();
            if (result == true)
                FirmwareManager.ReplaceSelectedUnitType(clonedUnitType);
        }

        /// <summary>
        /// The copy is added to the firmware before the editor opens, and a clone of it is edited.
        /// True replaces the selected unit type with the clone, false removes the copy from
        /// SelectedFirmware.UnitTypes, and null leaves the copy in the list.
        /// </summary>
        private void FirmwareManager_CopyUnitType(UnitTypeViewModel copiedUnitType)
        {
            FirmwareManager.AddUnitType(copiedUnitType);
            var clonedUnitType = (UnitTypeViewModel)copiedUnitType.Clone();

            var editor = new UnitTypeEditorWindow(new UnitTypeEditorModel(FirmwareManager, clonedUnitType));
            var result = editor.ShowDialog();
            if (result != null)
            {
                if (result.Value)
                    FirmwareManager.ReplaceSelectedUnitType(clonedUnitType);
                else
                    FirmwareManager.SelectedFirmware.UnitTypes.Remove(copiedUnitType);
            }
        }

        /// <summary>
        /// Same pattern as unit-type editing, except that the group editor takes only the clone and
        /// not the manager.
        /// </summary>
        void FirmwareManager_EditUnitTypeGroup(UnitTypeGroupViewModel originalUnitTypeGroup, UnitTypeGroupViewModel clonedUnitTypeGroup)
        {
            var editor = new UnitTypeGroupEditorWindow(new UnitTypeGroupEditorViewModel(clonedUnitTypeGroup));
            var result = editor.ShowDialog();
            if (result == true)
                FirmwareManager.ReplaceSelectedUnitTypeGroup(clonedUnitTypeGroup);
        }

        /// <summary>
        /// True replaces the selected group with the edited clone. False removes
        /// originalUnitTypeGroup from SelectedFirmware.UnitTypeGroups, and null changes nothing.
        /// </summary>
        void FirmwareManager_CreateUnitTypeGroup(UnitTypeGroupViewModel originalUnitTypeGroup, UnitTypeGroupViewModel clonedUnitTypeGroup)
        {
            var editor = new UnitTypeGroupEditorWindow(new UnitTypeGroupEditorViewModel(clonedUnitTypeGroup));
            var result = editor.ShowDialog();
            if (result != null)
            {
                if (result == true)
                    FirmwareManager.ReplaceSelectedUnitTypeGroup(clonedUnitTypeGroup);
                else
                    FirmwareManager.SelectedFirmware.UnitTypeGroups.Remove(originalUnitTypeGroup);
            }
        }

        /// <summary>
        /// True replaces the selected unit type with the edited clone. False removes
        /// originalUnitType from SelectedFirmware.UnitTypes, and null leaves the list as it is.
        /// </summary>
        void viewModel_CreateUnitType(UnitTypeViewModel originalUnitType, UnitTypeViewModel clonedUnitType)
        {
            var editor = new UnitTypeEditorWindow(new UnitTypeEditorModel(FirmwareManager, clonedUnitType));
            var result = editor.ShowDialog();
            if (result != null)
            {
                if (result.Value)
                    FirmwareManager.ReplaceSelectedUnitType(clonedUnitType);
                else
                    FirmwareManager.SelectedFirmware.UnitTypes.Remove(originalUnitType);
            }
        }

        /// <summary>
        /// Cancel and save-and-close both just close the window; neither handler sets DialogResult
        /// or changes the view model.
        /// </summary>
        void viewModel_CancelButtonClicked()
        {
            Close();
        }

        void viewModel_SaveAndCloseButtonClicked()
        {
            Close();
        }
    }
}
