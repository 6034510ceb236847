/*
 * Code-behind for a channel info editor that takes its view model from the DataContext, subscribes
 * to its removal requests and asks the user to confirm each removal before calling back into the
 * view model. When the view model arrives, the editor also gives the view model's hardware type
 * lists to a validation rule held as a resource, so visibility expressions are checked against
 * those types. Validation errors raised by text boxes are passed on through the ValidationError
 * event. Focusing a text box selects the list item that contains it.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Validators.ChannelSettings;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for ChannelInfoEditor.xaml
    /// </summary>
    public partial class ChannelInfoEditor : ExtendedUserControl
    {
        public ChannelInfoEditorViewModel ViewModel { get; set; }

        public ChannelInfoEditor()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.ChannelInfoEditor_DataContextChanged;
        }

        private void ChannelInfoEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as ChannelInfoEditorViewModel;
            // A DataContext of any other type is ignored, so ViewModel keeps the previous view
            // model and no handlers are attached.
            if (viewModel == null) return;

            this.ViewModel = viewModel;
            this.ViewModel.RemoveChannelSettingRequested += this.ConfirmRemoveChannelSetting;
            this.ViewModel.RemoveMainChannelSettingRequested += this.ConfirmRemoveMainChannelSetting;
            // FindResource throws if no resource with this key can be found, so the rule must be
            // declared in this control's resources or in resources above it.
            var validatorRule = (ChannelSettingVisibilityExpressionValidationRule)FindResource("ChannelSettingVisibilityExpressionValidationRule");
            validatorRule.AvailableChannelHardwareTypes = ViewModel.HardwareTypes;
            validatorRule.AvailableUnitTypeHardwareTypes = ViewModel.UnitHardwareTypes;

        }

        private void ConfirmRemoveMainChannelSetting(MainChannelSettingViewModel setting)
        {
            WpfMessageBoxResult result =
                WpfMessageBox.Show(string.Format(ChannelInfoEditorRes.ConfirmRemoveMainChannelSettingDialogText, setting.Name),
                ChannelInfoEditorRes.ConfirmRemoveMainChannelSettingDialogTitle, WpfMessageBoxButton.YesNo,
                                    WpfMessageBoxImage.Question, WpfMessageBoxResult.Cancel);

            // The dialog offers Yes and No, and any result other than Yes leaves the setting in
            // place.
            if (result == WpfMessageBoxResult.Yes)
            {
                ViewModel.RemoveMainChannelSetting(setting);
            }
        }

        private void ConfirmRemoveChannelSetting(ChannelSettingViewModel setting)
        {
            WpfMessageBoxResult result =
                WpfMessageBox.Show(string.Format(ChannelInfoEditorRes.ConfirmRemoveChannelSettingDialogText, setting.Name),
                ChannelInfoEditorRes.ConfirmRemoveChannelSettingDialogTitle, WpfMessageBoxButton.YesNo,
                                    WpfMessageBoxImage.Question, WpfMessageBoxResult.Cancel);

            // As with main settings, only a Yes answer removes the channel setting through the
            // view model.
            if (result == WpfMessageBoxResult.Yes)
            {
                ViewModel.RemoveChannelSetting(setting);
            }
        }

        private void TextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            OnValidationError(sender, e);
        }

        /// <summary>
        /// When nothing has subscribed, the event is null and the error is dropped.
        /// </summary>
        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (ValidationError != null)
            {
                ValidationError(sender, e);
            }
        }

        public event Action<object, ValidationErrorEventArgs> ValidationError;

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //When editing the channel info, we need as much space as possible.
            // In order to provide this I need to make the ListBoxItem wider when a textbox is in focus.
            //this is made by making the ListBoxItem "selected"
            var parent = (sender as UIElement).TryFindParent<ListBoxItem>();
            // If the focused text box is not inside a ListBoxItem, the selection does not change.
            if (parent != null)
            {
                parent.IsSelected = true;
            }
        }
    }
}
