/*
 * Lists the hardware types of a unit type or channel group and asks the user before one is
 * removed. Once loaded, the control listens for removal-request messages. The last matching view
 * model set as data context decides which requests it answers. A removal goes through only after
 * the channel-reference check and a Yes answer. Validation errors from the id box are passed on
 * through an event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for HardwareTypeCollectionEditor.xaml
    /// </summary>
    public partial class HardwareTypeCollectionEditor : ExtendedUserControl
    {
        /// <summary>
        /// Holds the last data context that was a collection editor view model; a data context of
        /// any other type leaves it unchanged.
        /// </summary>
        private HardwareTypeCollectionEditorViewModel _model;

        public HardwareTypeCollectionEditor()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Loaded can fire again after the control is unloaded and reloaded, so clearing this
            // control's registrations first keeps a single handler instead of one per load.
            Messenger.Unregister(this);

            ConfirmHardwareTypeRemovalWhenRequested();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue is HardwareTypeCollectionEditorViewModel hardwareTypeCollectionEditor)
            {
                _model = hardwareTypeCollectionEditor;
            }
        }

        private void ConfirmHardwareTypeRemovalWhenRequested()
        {
            Messenger.Register<HardwareTypeCollectionEditorViewModel.RequestRemovalConfirmationMessage>
                (this, ConfirmHardwareTypeRemoval);
        }

        private void ConfirmHardwareTypeRemoval(HardwareTypeCollectionEditorViewModel.RequestRemovalConfirmationMessage message)
        {
            // The message can arrive before a matching view model has been set as data context;
            // nothing is removed then. It is sent to every editor that is loaded (the unit type's
            // and a channel group's), and only the editor of that hardware type answers it.
            if (_model == null || message.HardwareType.CollectionEditor != _model)
            {
                return;
            }

            // A hardware type still referenced by a setting of the group's input or output channel
            // cannot be removed: the user gets a warning and the model is left untouched. Without
            // a channel group this check is skipped.
            if (_model.ChannelGroup != null
                && (_model.ChannelGroup.InChannel.HasReferenceToHardwareFromChannelSetting(message.HardwareType.HardwareType.Model)
                || _model.ChannelGroup.OutChannel.HasReferenceToHardwareFromChannelSetting(message.HardwareType.HardwareType.Model)))
            {
                var message1 = string.Format(
                    UnitTypeEditorRes.ReferencesToChannelHardwareAlert_Text,
                    message.HardwareType.HardwareType.Name,
                    message.HardwareType.HardwareType.Id);

                WpfMessageBox.Show(message1,
                    UnitTypeEditorRes.ReferencesToChannelHardwareAlert_Title,
                    WpfMessageBoxButton.OK,
                    WpfMessageBoxImage.Warning,
                    WpfMessageBoxResult.OK);

                return;
            }

            // Only an explicit Yes removes the hardware type; No or closing the box leaves the
            // list as it is.
            var confirm = WpfMessageBox.Show(
                string.Format(UnitTypeEditorRes.ConfirmRemoveHardwareTypeDialogText, message.HardwareType.HardwareType.Name),
                UnitTypeEditorRes.ConfirmRemoveHardwareTypeDialogTitle,
                WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Question,
                WpfMessageBoxResult.Cancel);

            if (confirm == WpfMessageBoxResult.Yes)
            {
                _model.RemoveHardwareType(message.HardwareType);
            }
        }

        /// <summary>
        /// Raised for each validation error of the hardware id box, with the original sender, so a
        /// parent control can react; nothing happens when there are no subscribers.
        /// </summary>
        public event Action<object, ValidationErrorEventArgs> HardwareIdError;

        private void HardwareIdTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            OnHardwareIdError(sender, e);
        }

        private void OnHardwareIdError(object sender, ValidationErrorEventArgs e)
        {
            HardwareIdError?.Invoke(sender, e);
        }
    }
}
