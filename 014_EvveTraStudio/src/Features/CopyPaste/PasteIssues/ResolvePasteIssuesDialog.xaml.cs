/*
 * Code-behind for the paste issue dialog, which turns view model messages into window actions. A
 * close message closes the window. An ignored-nodes confirmation message shows a Yes/No warning,
 * and a Yes answer sends a paste message back through the messenger. The window also handles
 * channel selection in a tree view: it accepts only selectable options, then unchecks the channel
 * picker's toggle button.
 */
using System.Windows.Controls;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using System.Windows;
using static EvveTra.Studio.Features.CopyPaste.PasteIssues.ResolvePasteIssuesDialogViewModel;
using EvveTra.Studio.HelpClasses;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public partial class ResolvePasteIssuesDialog : InfrastructureWindow
    {
        public ResolvePasteIssuesDialog()
        {
            InitializeComponent();
            // Both registrations happen in the constructor, so messages the view model sends after
            // the window exists are handled.
            CloseDialogWhenRequested();
            ShowIgnoredNodesConfirmationWhenRequested();
        }

        private void CloseDialogWhenRequested()
        {
            RegisterMessage<CloseMessage>(_ => { Close(); });
        }
        
        private void ShowIgnoredNodesConfirmationWhenRequested()
        {
            RegisterMessage<ShowIgnoredNodesConfirmationMessage>(_ => { ShowIgnoredNodesConfirmation(); });
        }

        private void ShowIgnoredNodesConfirmation()
        {
            var response = WpfMessageBox.Show(
                ResolvePasteIssuesDialogRes.IgnoredNodesConfirmation_Message,
                ResolvePasteIssuesDialogRes.IgnoredNodesConfirmation_Title,
                WpfMessageBoxButton.YesNo,
                WpfMessageBoxImage.Warning,
                WpfMessageBoxResult.Yes);
            // Only Yes continues the paste. No sends nothing, so the dialog stays open and the
            // user can change the choices.
            if (response == WpfMessageBoxResult.Yes)
            {
                Messenger.Send(new PasteClipboardItemsMessage());
            }
        }
        private void SelectedChannelChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var treeView = (TreeView)sender;

            // The picker stays open when the option is not accepted, so clicking a non-selectable
            // entry does not close it.
            if (TrySelectChannel(treeView, (ChannelSelectionIssue.ChannelOption)e.NewValue))
            {
                CloseChannelSelectionPopup(treeView);
            }
        }

        /// <summary>
        /// Returns false without changing anything when the tree's DataContext is not a channel
        /// selection issue or the option cannot be selected.
        /// </summary>
        private static bool TrySelectChannel(TreeView treeView, ChannelSelectionIssue.ChannelOption newChannel)
        {
            var channelSelectionIssue = treeView.DataContext as ChannelSelectionIssue;
            if (channelSelectionIssue == null)
            {
                return false;
            }

            if (!newChannel.CanBeSelected)
            {
                return false;
            }

            channelSelectionIssue.SelectedChannel = newChannel;
            return true;
        }

        private void CloseChannelSelectionPopup(TreeView treeView)
        {
            var panel = treeView.TryFindParent<StackPanel>();
            if (panel?.Children == null)
            {
                return;
            }

            foreach (var childElement in panel.Children)
            {
                // Only the first ToggleButton named SelectChannelButton among the nearest
                // StackPanel ancestor's direct children is unchecked. If no such button exists,
                // nothing changes.
                if (!(childElement is System.Windows.Controls.Primitives.ToggleButton button) || button.Name != "SelectChannelButton")
                {
                    continue;
                }
                
                button.IsChecked = false;
                return;
            }
        }
    }
}
