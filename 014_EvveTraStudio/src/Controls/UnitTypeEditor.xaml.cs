/*
 * Edits a unit type model: when the data context changes, it keeps the UnitTypeEditorModel and
 * builds a hardware type collection view model for the nested UnitHardwareEditor. On Loaded it
 * gives the unit's hardware models to the two expression validators, renumbers the channel groups
 * when there are several, and registers Messenger handlers. Those handlers open modal windows to
 * create or edit a channel group, or ask for confirmation before removing one. Validation errors
 * are counted to disable or enable the save buttons, and Save and Cancel set the parent window's
 * DialogResult. It also loads a .bin file into the unit type's binary and tracks which versions
 * that binary may upgrade.
 */
using EvveTra.Studio.Core;
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Infrastructure.Helpers;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Windows;
using EvveTra.Studio.Windows.FirmwareManager;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls
{
    using EvveTra.Studio.Models.FirmwareManager;
    using EvveTra.Studio.Validators.UnitSettingsValidators;

    /// <summary>
    /// Interaction logic for UnitTypeEditor.xaml
    /// </summary>
    public partial class UnitTypeEditor
    {
        /// <summary>
        /// Upper limit handed to the unit hardware collection editor in
        /// UnitTypeEditor_DataContextChanged.
        /// </summary>
        private const uint MaxNumberOfUnitHardwareTypes = 32;
        /// <summary>
        /// Upper limit handed to both the create and the edit channel group windows.
        /// </summary>
        private const uint MaxNumberOfChannelHardwareTypes = 16;

        public UnitTypeEditor()
        {
            InitializeComponent();

            Loaded += OnLoaded;

            DataContextChanged += UnitTypeEditor_DataContextChanged;
        }

        /// <summary>
        /// Every step here reads _model, so it needs UnitTypeEditor_DataContextChanged to have
        /// stored a model before the control loads.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            InitMemoryUsageValidation();

            InitNumberOfComponentsValidation();

            InitChannelGroupSortOrder();

            ShowCreateChannelGroupWindowWhenRequested();

            ShowEditChannelGroupWindowWhenRequested();

            ShowRemovalChannelGroupConfirmWhenRequested();
        }

        private void InitChannelGroupSortOrder()
        {
            // Only two or more groups need an index; with zero or one group nothing is reordered.
            if (_model.ChannelGroups.Count() > 1)
            {
                // ensure defined sort order
                _model.UpdateChannelGroupIndex();
            }
        }

        private void InitNumberOfComponentsValidation()
        {
            // Select runs lazily, so the validator sees the current contents of UnitHardwareTypes
            // each time it enumerates, as long as the same collection object is kept.
            NumberOfComponentsExpressionValidator.AvailableHardwareTypes = _model.UnitType.UnitHardwareTypes.Select(x=>x.Model);
        }

        private void InitMemoryUsageValidation()
        {
            MemoryUsageExpressionValidator.AvailableHardwareTypes = _model.UnitType.UnitHardwareTypes.Select(x=> x.Model);
        }

        private void ShowRemovalChannelGroupConfirmWhenRequested()
        {
            Messenger.Register<UnitTypeEditorModel.ShowRemoveChannelGroupWindowMessage>(this, (message) =>
            {
                ShowConfirmChannelGroupRemoval(message.ChannelGroup);
            });
        }

        private void ShowCreateChannelGroupWindowWhenRequested()
        {
            Messenger.Register<UnitTypeEditorModel.ShowCreateChannelGroupWindowMessage>(this, ShowCreateChannelGroupWindow);
        }

        private void ShowCreateChannelGroupWindow(UnitTypeEditorModel.ShowCreateChannelGroupWindowMessage message)
        {
            // Both channels get a component id from the selected firmware, but the output's id is
            // then forced to the input's id plus one: an input id of 7 gives an output id of 8,
            // whatever the second call returned.
            var inputChannel = CreateChannelInfo();
            var outputChannel = CreateChannelInfo();
            outputChannel.Component.Id = inputChannel.Component.Id + 1;
            // HardwareTypes starts empty; the window receives the unit's hardware types and the
            // currently selected firmware separately.
            var createChannelGroupWindowDataModel = new CreateChannelGroupWindowData
            {
                UnitType = message.UnitType,
                HardwareTypes = new ObservableCollection<Model.HardwareType>(),
                InChannel = inputChannel,
                OutChannel = outputChannel,
                MaxNumberOfChannelHardwareTypes = MaxNumberOfChannelHardwareTypes,
                FirmwareManager = _model.FirmwareManager,
                CurrentFirmware = _model.FirmwareManager.SelectedFirmware,
                UnitHardwareTypes = message.UnitType.UnitHardwareTypes,
            };
            var viewModel = createChannelGroupWindowDataModel.MapTo<CreateChannelGroupWindowModel>();
            var createChannelGroupWindow = new CreateChannelGroupWindow(viewModel)
            {
                Owner = this.TryFindParent<Window>(),
            };
            // ShowDialog blocks until the window closes, and its result is not read here.
            createChannelGroupWindow.ShowDialog();
        }

        private Model.ChannelInfo CreateChannelInfo()
        {
            return new Model.ChannelInfo
            {
                Component = new Model.ComponentInfo(null)
                {
                    Id = _model.FirmwareManager.SelectedFirmware.GetNextComponentId(),
                    Type = Model.ComponentType.ChannelComponent,
                }
            };
        }


        private void ShowEditChannelGroupWindowWhenRequested()
        {
            Messenger.Register<UnitTypeEditorModel.ShowEditChannelGroupWindowMessage>(this, ShowEditChannelGroupWindow);
        }

        private void ShowEditChannelGroupWindow(UnitTypeEditorModel.ShowEditChannelGroupWindowMessage message)
        {
            var editChannelGroupWindowDataModel = new EditChannelGroupWindowData
            {
                ChannelGroup = (Model.ChannelGroup)message.UnitType.ChannelGroups.Single(cg => cg.Id == message.ChannelGroupId).Clone(),
                MaxNumberOfChannelHardwareTypes = MaxNumberOfChannelHardwareTypes,
                FirmwareManager = _model.FirmwareManager,
                CurrentFirmware = _model.FirmwareManager.SelectedFirmware,
                UnitHardwareTypes = message.UnitType.UnitHardwareTypes,
            };
            var viewModel = editChannelGroupWindowDataModel.MapTo<EditChannelGroupWindowModel>();
            var editChannelGroupWindow = new EditChannelGroupWindow(viewModel)
            {
                Owner = this.TryFindParent<Window>(),
            };
            editChannelGroupWindow.ShowDialog();
        }


        /// <summary>
        /// Event which is raised when Expression validation error occurs
        /// </summary>
        public event Action<object, ValidationErrorEventArgs> ExpressionValidationError;
        private UnitTypeEditorModel _model;


        private void UnitTypeEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws for any other DataContext type. A fresh hardware editor view model
            // is built on every change to a non-null model.
            _model = (UnitTypeEditorModel)DataContext;
            // With a null data context, _model becomes null and UnitHardwareEditor keeps whatever
            // view model it had before.
            if (_model == null)
                return;
            var viewModel = new HardwareTypeCollectionEditorViewModel(_model.UnitType.UnitHardwareTypes,
                unitType: _model.UnitType,
                maxNumberOfHardwareTypes: MaxNumberOfUnitHardwareTypes, null);
            this.UnitHardwareEditor.DataContext = viewModel;
        }

        private void ConfirmUnitHardwareRemoval(HardwareTypeEditorViewModel hardwareType)
        {
            var messageBoxResult = WpfMessageBox.Show(string.Format(UnitTypeEditorRes.ConfirmRemoveHardwareTypeDialogText, hardwareType.HardwareType.Name),
                UnitTypeEditorRes.ConfirmRemoveHardwareTypeDialogTitle,
                WpfMessageBoxButton.YesNo,
                    WpfMessageBoxImage.Warning,
                    WpfMessageBoxResult.No);

            // Only Yes removes; No is the preselected answer, and the cast expects the view model
            // set in UnitTypeEditor_DataContextChanged.
            if (messageBoxResult == WpfMessageBoxResult.Yes)
                ((HardwareTypeCollectionEditorViewModel)this.UnitHardwareEditor.DataContext).RemoveHardwareType(hardwareType);
        }

        void saveAndCloseButton_Click(object sender, RoutedEventArgs e)
        {
            var parentWindow = this.TryFindParent<Window>();
            // Setting DialogResult on a window opened with ShowDialog closes that window and
            // returns the value to its caller.
            parentWindow.DialogResult = true;
        }

        void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            var parentWindow = this.TryFindParent<Window>();
            parentWindow.DialogResult = false;
        }
        /// <summary>
        /// Number of validation errors currently reported to HandleValidationError; the save
        /// buttons are re-enabled only when it drops back to zero.
        /// </summary>
        private int errorCount = 0;

        private void HandleValidationError(object sender, ValidationErrorEventArgs e)
        {
            Control control = (Control)sender;

            if (e.Action == ValidationErrorEventAction.Added)
            {
                ValidationHelper.ShowValidationErrorInToolTip(control, e.Error);
                SaveButton.IsEnabled = false;
                SaveAndCloseButton.IsEnabled = false;
                errorCount++;
            }
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                errorCount--;
            }

            // Example: two errors are added, so the count is 2; removing one leaves 1, and the
            // buttons stay disabled; removing the second gives 0, which enables both buttons and
            // clears the tooltip of the control that sent that last event.
            if (errorCount == 0)
            {
                control.ToolTip = null;
                SaveButton.IsEnabled = true;
                SaveAndCloseButton.IsEnabled = true;
            }
        }

        private void ShowConfirmChannelGroupRemoval(UnitTypeEditorModel.ChannelGroup channelGroup)
        {
            var messageBoxResult = WpfMessageBox.Show(
                string.Format(UnitTypeEditorRes.ConfirmRemovalChannelGroupText, channelGroup.Name),
                UnitTypeEditorRes.ConfirmRemovalChannelGroupTitle,
                WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Warning,
                WpfMessageBoxResult.No);

            // The removal itself is left to the model, and happens only on Yes.
            if (messageBoxResult == WpfMessageBoxResult.Yes)
                _model.RemoveChannelGroup(channelGroup);

        }

        /// <summary>
        /// The unit type's binary: its bytes replace the content, which the firmware export service
        /// writes under the binary's name when the firmware is saved.
        /// </summary>
        private void LoadBinaryFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { DefaultExt = ".bin", Filter = "Binary file (*.bin)|*.bin" };
            // ShowDialog returns a nullable bool; Cancel or closing the dialog gives false or null
            // and leaves the binary unchanged.
            if (dialog.ShowDialog() != true)
                return;

            var binaryFile = _model.UnitType.BinaryFileInfo;
            binaryFile.BinaryFileInfo.LoadFile(dialog.FileName);
            // Clearing the deletion mark keeps a freshly loaded binary from being treated as
            // deleted.
            binaryFile.IsMarkedForDeletion = false;
            // A size gives the binary its name and makes it count as content.
            binaryFile.Size = binaryFile.Data.Length;
        }

        private void UpgradeableVersionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox's DataContext is the version row it stands for; checking it adds that
            // version and unchecking it removes it in the handler below.
            var version = (BinaryFileUpgradeabilityViewModel)((CheckBox)sender).DataContext;
            _model.UnitType.BinaryFileInfo.AddUpgradeableVersion(version.Version);
        }

        private void UpgradeableVersionCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var version = (BinaryFileUpgradeabilityViewModel)((CheckBox)sender).DataContext;
            _model.UnitType.BinaryFileInfo.RemoveUpgradeableVersion(version.Version);
        }

        private void Expression_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            OnExpressionValidationError(sender, e);
        }

        private void OnExpressionValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Copying the delegate to a local variable means the null check and the call use the
            // same subscriber list, even if a handler unsubscribes in between.
            Action<object, ValidationErrorEventArgs> handler = ExpressionValidationError;
            if (handler != null) handler(sender, e);
        }
    }
}
