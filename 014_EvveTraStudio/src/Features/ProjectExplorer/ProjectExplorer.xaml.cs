/*
 * Code-behind for the project explorer tree. It passes clicks, renames and drags of units,
 * channels and portals to the ProjectExplorerViewModel taken from its DataContext, and it answers
 * messenger requests with dialogs. The view model is cached in _viewModel when the DataContext
 * changes, and several handlers read that field. Two warnings from
 * ChangeStandardUnitCommandHandler are registered in the constructor, while selection requests
 * come through SelectInProjectExplorerMessage, which is registered once initialization runs. When
 * the user confirms the hidden-signal warning, the standard unit change runs again on the same
 * command object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvveTra.Studio.Commands.Units;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using AutoMapper;
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.ViewModels;
using Messages = EvveTra.Studio.Messages;
using System.Windows.Shell;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public partial class ProjectExplorer : ExtendedUserControl
    {
        /// <summary>
        /// Set on mouse down and cleared once the left button is found released. The mouse-move
        /// handler only checks whether a point is set, and never reads its coordinates.
        /// </summary>
        private Point? _dragStartPoint;
        /// <summary>
        /// Holds the last ProjectExplorerViewModel seen as DataContext. It is used by the save,
        /// selection and click handlers.
        /// </summary>
        private ProjectExplorerViewModel _viewModel;
        public ProjectExplorer()
        {
            InitializeComponent();
            DataContextChanged += ProjectExplorer_DataContextChanged;

            // These messenger registrations happen in the constructor, so they are active before
            // the control is initialized or gets a DataContext.
            ConfirmRemoveHiddenSignalsWhenRequested();
            ShowChannelsWithChangedDirectionsWarningWhenRequested();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Selection requests are registered here, after base initialization, rather than in
            // the constructor.
            RegisterMessage<SelectInProjectExplorerMessage>((m) => SelectInProjectExplorer(m));
        }

        private void ProjectExplorer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ProjectExplorerViewModel evm)
            {
                _viewModel = evm;
                // The save-standard-unit request from the view model comes back to
                // viewModel_SaveStandardUnitRequested, which opens the dialog.
                _viewModel.SaveStandardUnitRequested += viewModel_SaveStandardUnitRequested;
            }
        }

        private void viewModel_SaveStandardUnitRequested(UnitViewModel u)
        {
            // Bundles the unit with the project's current firmware and the export service, so the
            // dialog model can be built from one object.
            var request = new CreateStandardUnitData
            {
                Unit = u,
                Firmware = _viewModel.Project.CurrentFirmware,
                FirmwareExportService = _viewModel.FirmwareExportService
            };
            var viewModel = AutoMapperHelper.MapTo<CreateStandardUnitModel>(request);
            // The window is owned by the nearest parent Window, and ShowDialog blocks until it
            // closes.
            var window = new CreateStandardUnitWindow(viewModel)
            {
                Owner = this.TryFindParent<Window>()
            };
            window.ShowDialog();
        }

        private void UnitNameTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = (System.Windows.Controls.TextBox)sender;
            var unit = (UnitViewModel)textBox.DataContext;
            // Edit mode is switched off before the typed text is written to the unit's Name.
            unit.EnableUnitNameEdit = false;
            unit.Name = textBox.Text;
        }

        private void UnitNameTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = (System.Windows.Controls.TextBox)sender;
            textBox.Focus();
            // Selecting all the text lets the user type straight over the current name when the
            // edit box appears.
            textBox.SelectAll();
        }

        private void ExplorerItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(this);
        }

        private void ExplorerItem_MouseMove(object sender, MouseEventArgs e)
        {
            // A released left button cancels any pending drag, so a plain hover never starts one.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragStartPoint = null;
            }

            if (!_dragStartPoint.HasValue)
            {
                return;
            }

            var vm = ((FrameworkElement)sender).DataContext;

            if (vm is UnitViewModel unitViewModel)
            {
                // A unit drag is queued through the Dispatcher, whereas channel and portal drags
                // start at once. A portal drag carries the Portal model, not its view model.
                Dispatcher.BeginInvoke(() =>
                    DragDrop.DoDragDrop(this, vm as UnitViewModel, DragDropEffects.Copy));
            }
            else if (vm is ChannelViewModel channelViewModel)
            {
                DragDrop.DoDragDrop(this, vm as ChannelViewModel, DragDropEffects.Copy);
            }
            else if (vm is PortalViewModel)
            {
                var portalVm = vm as PortalViewModel;
                DragDrop.DoDragDrop(this, portalVm.Portal, DragDropEffects.Copy);
            }
            // The event is marked handled whenever a drag point was set, even if the DataContext
            // matched none of the three types.
            e.Handled = true;
        }

        private void FindUnitInSchemaClicked(object sender, RoutedEventArgs e)
        {
            // The clicked element's visual parent carries the unit as its DataContext. The
            // as-casts give null when it does not.
            var unitVm =
                VisualTreeHelper.GetParent((sender as FrameworkElement)) as FrameworkElement;
            var unit = unitVm.DataContext as UnitViewModel;
            var vm = (ProjectExplorerViewModel)DataContext;
            vm.FindUnitInSchema(unit);
        }

        private void FindChannelInSchemaClicked(object sender, RoutedEventArgs e)
        {
            var channelVm = VisualTreeHelper.GetParent((sender as FrameworkElement)) as FrameworkElement;
            // Any ViewModelBase is accepted here, so channel rows of different view model types
            // can share this handler.
            var channel = channelVm.DataContext as ViewModelBase;
            var vm = (ProjectExplorerViewModel)DataContext;
            vm.FindChannelInSchema(channel);
        }

        private void SaveStandardUnitClicked(object sender, RoutedEventArgs e)
        {
            var unitVm =
                VisualTreeHelper.GetParent((sender as FrameworkElement)) as FrameworkElement;
            var unit = unitVm.DataContext as UnitViewModel;
            // Nothing happens when the parent's DataContext is not a UnitViewModel. Otherwise the
            // request goes through the view model instead of opening the window directly.
            if (unit != null)
            {
                _viewModel.OnSaveStandardUnitRequested(unit);
            }
        }

        private void ConfirmRemoveHiddenSignalsWhenRequested()
        {
            Messenger.Register<ChangeStandardUnitCommandHandler.ConfirmRemoveHiddenSignalsMessage>(this,
                ConfirmRemoveHiddenSignals);
        }

        private void ConfirmRemoveHiddenSignals(ChangeStandardUnitCommandHandler.ConfirmRemoveHiddenSignalsMessage message)
        {
            // With units "U1" and channels "A" and "B", the list becomes "U1\nA\nB". With no
            // single unit, it is only "A\nB".
            IEnumerable<string> warningItems = message.Unit == null
                ? Array.Empty<string>() // Changing STDUnit on multiple units: no need to name them all
                : new string[] { message.Unit.Name }; // Changing STDUnit on a single unit: Better to name it
            warningItems = warningItems.Concat(message.Channels.Select(c => c.Name));
            string warning = string.Join("\n", warningItems.ToArray());
            var dialogResult = WpfMessageBox.Show(
                String.Format(ProjectExplorerRes.ConfirmRemoveHiddenSignals_Message, warning),
                ProjectExplorerRes.ChangeStandardUnitWarning_Title,
                WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Warning, WpfMessageBoxResult.No);
            // The dialog defaults to No. On Yes the flag is set on the same command, which runs
            // again through a new handler. On No nothing is re-run.
            if (dialogResult == WpfMessageBoxResult.Yes)
            {
                message.ChangeCommand.SkipHiddenSignalCheck = true;
                Command(new ChangeStandardUnitCommandHandler(message.ChangeCommand, this.Messenger));
            }
        }

        private void ShowChannelsWithChangedDirectionsWarningWhenRequested()
        {
            Messenger.Register<ChangeStandardUnitCommandHandler.ShowChannelsWithChangedDirectionsWarningMessage>(this,
                ShowChannelsWithChangedDirectionsWarning);
        }
        
        private void ShowChannelsWithChangedDirectionsWarning(ChangeStandardUnitCommandHandler.ShowChannelsWithChangedDirectionsWarningMessage message)
        {
            // Sorted by unit name, then by channel name. Channels (U2, X), (U1, B) and (U1, A)
            // become "U1 - A\nU1 - B\nU2 - X".
            IEnumerable<string> warningItems = message.Channels
                .OrderBy(c => c.Channel.UnitChannelGroup.Unit.Name)
                .ThenBy(c => c.Channel.Name)
                .Select(c => c.Channel.UnitChannelGroup.Unit.Name + " - " + c.Channel.Name);
            string warning = string.Join("\n", warningItems.ToArray());
            var dialogResult = WpfMessageBox.Show(
                String.Format(ProjectExplorerRes.ChannelsWithChangedDirectionsWarning_Message, warning),
                ProjectExplorerRes.ChangeStandardUnitWarning_Title,
                WpfMessageBoxButton.OK, WpfMessageBoxImage.Information, WpfMessageBoxResult.OK);
        }

        private void SelectInProjectExplorer(SelectInProjectExplorerMessage message)
        {
            // The tree gets focus before the selection is set, even when no item matches.
            TrvProjectItems.Focus();
            if (message.SelectedItem is UnitViewModel)
            {
                _viewModel.SelectedItem = (UnitViewModel)message.SelectedItem;
            }
            else if (message.SelectedItem is UnitNodeViewModel unitNode)
            {
                // Only the top-level ProjectExplorerItems are searched for the unit the node
                // refers to.
                foreach (var item in _viewModel.ProjectExplorerItems)
                {
                    var unitVm = item as UnitViewModel;
                    if (unitVm == unitNode.Unit)
                    {
                        _viewModel.SelectedItem = unitVm;
                        return;
                    }
                }
            }
            else if (message.SelectedItem is ChannelNodeViewModel channelViewModel)
            {
                foreach (var item in _viewModel.ProjectExplorerItems)
                {
                    if (item is UnitViewModel unitVm)
                    {
                        foreach (UnitViewModel.ChannelGroup channelGroup in unitVm.ChannelGroups)
                        {
                            foreach (ChannelViewModel channelVm in channelGroup.Channels)
                            {
                                // A channel matches only when both its Id and its channel group Id
                                // equal those of the requested channel.
                                if (channelVm.Id == channelViewModel.Channel.Id && 
                                    channelVm.UnitChannelGroup.ChannelGroupId ==
                                    channelViewModel.Channel.UnitChannelGroup.ChannelGroupId)
                                {
                                    _viewModel.SelectedItem = channelVm;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        
        private void TrvProjectItems_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TrvProjectItems.SelectedItem != null)
            {
                // Clearing the selection first makes the next assignment a change, even when the
                // same item is clicked again.
                _viewModel.SelectedItem = null;
                _viewModel.SelectedItem = TrvProjectItems.SelectedItem;
            }
        }
    }
}
