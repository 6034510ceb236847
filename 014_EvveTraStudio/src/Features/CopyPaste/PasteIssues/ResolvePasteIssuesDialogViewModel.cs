/*
 * Drives the paste issue dialog by holding the issues, validators that check them against each
 * other, and the command that performs the paste. Init must run after construction to initialize
 * each issue and subscribe to its changes. After that, selecting a channel or unit, or editing a
 * new portal signal name, reruns the matching duplicate validator, and a channel choice also
 * refreshes which options show as used. DoPaste resolves every issue and then either pastes
 * directly or, when a channel or unit is set to be ignored, asks the view for confirmation. In
 * that case it pastes only when the view sends the paste message back, and a finished paste ends
 * with a close message to the view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Validators;
using EvveTra.Windows.Core.Commands;
using GalaSoft.MvvmLight;
using static EvveTra.Studio.Features.CopyPaste.PasteIssues.ChannelSelectionIssue;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public class ResolvePasteIssuesDialogViewModel : InfrastructureViewModel
    {
        /// <summary>
        /// Passed on to the command handler that performs the paste.
        /// </summary>
        private readonly PasteClipboardSchemaItemsCommand _pasteCommand;

        /// <summary>
        /// Each validator is built over the subset of issues of its type and is rerun when a
        /// relevant property of any of those issues changes.
        /// </summary>
        private readonly DuplicateSelectedChannelsValidator _duplicateSelectedChannelsValidator;
        private readonly DuplicateSelectedUnitsValidator _duplicateSelectedUnitsValidator;
        private readonly DuplicateNewPortalSignalNameValidator _duplicateNewPortalSignalNameValidator;
        public IEnumerable<IPasteIssue> Issues { get; set; }

        public System.Windows.Input.ICommand DoPasteCommand { get; private set; }

        /// <summary>
        /// Lets a derived type exist without issues or a paste command. In that case the
        /// validators, DoPasteCommand and the message registration stay unset.
        /// </summary>
        protected ResolvePasteIssuesDialogViewModel()
        {
        }

        public ResolvePasteIssuesDialogViewModel(IPasteIssue[] issues,
            PasteClipboardSchemaItemsCommand pasteCommand)
        {
            Issues = issues;
            _pasteCommand = pasteCommand;

            // Issues must be assigned before the validators are built, since each one filters it
            // by type.
            _duplicateSelectedChannelsValidator = new DuplicateSelectedChannelsValidator(Issues.OfType<ChannelSelectionIssue>());
            _duplicateSelectedUnitsValidator = new DuplicateSelectedUnitsValidator(Issues.OfType<UnitSelectionIssue>());
            _duplicateNewPortalSignalNameValidator = new DuplicateNewPortalSignalNameValidator(
                Issues.OfType<DuplicatePortalConnectionIssue>());

            CreateCommands();
            // Registers for the paste message that the view sends after the user confirms ignored
            // nodes.
            PasteSchemaItemsWhenRequested();
        }

        private void PasteSchemaItemsWhenRequested()
        {
            RegisterMessage<PasteClipboardItemsMessage>(_ => { PasteClipboardItems(); });
        }

        private void CreateCommands()
        {
            // The command is enabled only while every issue has a resolution.
            DoPasteCommand = new RelayCommand(DoPaste, CanPaste);
        }
        
        public void DoPaste()
        {
            // Every issue is resolved before the ignore check, so a paste that follows a later
            // confirmation uses these resolutions.
            foreach (var pasteIssue in Issues)
                pasteIssue.Resolve();
            if (NodesAreIgnored())
            {
                RequestIgnoredNodesConfirmation();
                return;
            }
            PasteClipboardItems();
        }

        private bool CanPaste()
        {
            return Issues.All(x => x.HasResolution);
        }

        /// <summary>
        /// True when at least one channel or unit issue has its ignore option selected. Other issue
        /// types never count.
        /// </summary>
        private bool NodesAreIgnored()
        {
            if (Issues.OfType<ChannelSelectionIssue>().Any(x => x.SelectedChannel == x.IgnoreChannelOption))
            {
                return true;
            }

            if (Issues.OfType<UnitSelectionIssue>().Any(x => x.SelectedUnit == x.IgnoreUnitOption))
            {
                return true;
            }

            return false;
        }

        private void RequestIgnoredNodesConfirmation()
        {
            Messenger.Send(new ShowIgnoredNodesConfirmationMessage());
        }

        private void PasteClipboardItems()
        {
            // The dialog is asked to close only after the handler call returns.
            Command(new DoPasteClipboardSchemaItemsCommandHandler(_pasteCommand, Messenger));
            RequestDialogClose();
        }
        private void RequestDialogClose()
        {
            Messenger.Send(new CloseMessage());
        }

        /// <summary>
        /// Must be called after construction. Each call subscribes the change handlers again.
        /// </summary>
        public void Init()
        {
            InitChannelSelectionIssues();
            InitUnitSelectionIssues();
            InitDuplicatePortalConnectionIssues();
        }

        private void InitChannelSelectionIssues()
        {
            var channelSelectionIssues = Issues.OfType<ChannelSelectionIssue>();
            foreach (var issue in channelSelectionIssues)
            {
                issue.Init();
                issue.PropertyChanged += ChannelSelectionIssuePropertyChanged;
            }
        }

        private void ChannelSelectionIssuePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ChannelSelectionIssue.SelectedChannel))
            {
                // The duplicate check runs before the used flags are refreshed.
                _duplicateSelectedChannelsValidator.Validate();
                if (sender is ChannelSelectionIssue channelSelectionIssue)
                {
                    UpdateUsedChannelOptions(channelSelectionIssue);
                }   
            }
        }

        private void UpdateUsedChannelOptions(ChannelSelectionIssue channelSelection)
        {
            // Collects the options currently chosen by all channel issues, skipping empty choices
            // and channel id 0. The result is materialized once so the query is not rerun for
            // every option visited.
            var usedChannels = Issues
                .OfType<ChannelSelectionIssue>()
                .Where(HasSelectedChannel)
                .Select(c => c.SelectedChannel);

            var channelOptions = usedChannels as ChannelOption[] ?? usedChannels.ToArray();
            // Every option tree of every channel issue is refreshed, not only the tree of the
            // issue that changed.
            foreach (var channelSelectionIssue in Issues.OfType<ChannelSelectionIssue>())
            {
                foreach (ChannelOption issueChannelOption in channelSelectionIssue.ChannelOptions)
                {
                    UpdateUsedChannelOption(issueChannelOption, channelOptions);
                }
            }
        }

        private static void UpdateUsedChannelOption(
            ChannelOption issueChannelOption, 
            ChannelOption[] usedChannelOptions)
        {
                    // Only leaf options get IsUsed set. A leaf matches a chosen option with the
                    // same channel id when the leaf has no group id or both group ids are equal.
                    // For example, a leaf with channel 5 and no group is used when any issue chose
                    // channel 5 in group 2, but a leaf with channel 5 in group 3 is not.
                    if (!issueChannelOption.Children.Any())
                    {
                        issueChannelOption.IsUsed = usedChannelOptions.Any(o =>
                            o.ChannelId == issueChannelOption.ChannelId &&
                            (issueChannelOption.ChannelGroupId == null ||
                             issueChannelOption.ChannelGroupId == o.ChannelGroupId));
            
                        return;
                    }

                    // Options with children are walked recursively, and their own IsUsed is left
                    // unchanged.
                    foreach (var childOption in issueChannelOption.Children)
                    {
                        UpdateUsedChannelOption(childOption, usedChannelOptions);
                    }
                }

        private bool HasSelectedChannel(ChannelSelectionIssue issue)
        {
            // A choice with channel id 0 is not counted, so it never marks options as used.
            return issue.SelectedChannel != null && issue.SelectedChannel.ChannelId != 0;
        }

        private void InitUnitSelectionIssues()
        {
            var unitSelectionIssues = Issues.OfType<UnitSelectionIssue>();
            foreach (var issue in unitSelectionIssues)
            {
                issue.Init();
                issue.PropertyChanged += UnitSelectionIssuePropertyChanged;
            }
        }

        private void UnitSelectionIssuePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of SelectedUnit triggers the duplicate unit check.
            if (args.PropertyName == nameof(UnitSelectionIssue.SelectedUnit))
            {
                _duplicateSelectedUnitsValidator.Validate();
            }
        }

        private void InitDuplicatePortalConnectionIssues()
        {
            var duplicatePortalConnectionIssues = Issues.OfType<DuplicatePortalConnectionIssue>();
            foreach (var issue in duplicatePortalConnectionIssues)
            {
                issue.Init();
                issue.PropertyChanged += DuplicatePortalConnectionIssuePropertyChanged;
            }
        }

        private void DuplicatePortalConnectionIssuePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only edits to NewSignalName rerun the duplicate name check.
            if (args.PropertyName == nameof(DuplicatePortalConnectionIssue.NewSignalName))
            {
                _duplicateNewPortalSignalNameValidator.Validate();
            }
        }

        /// <summary>
        /// Carries the issues and paste command needed to open the dialog.
        /// </summary>
        public class ShowMessage
        {
            public IPasteIssue[] Issues { get; set; }
            public PasteClipboardSchemaItemsCommand PasteCommand { get; set; }

            public ShowMessage(IPasteIssue[] issues, PasteClipboardSchemaItemsCommand pasteCommand)
            {
                Issues = issues;
                PasteCommand = pasteCommand;
            }
        }

        /// <summary>
        /// This class and the two below carry no data; their type alone tells the receiver what to
        /// do.
        /// </summary>
        public class CloseMessage
        {
        }

        public class ShowIgnoredNodesConfirmationMessage
        {
        }

        public class PasteClipboardItemsMessage
        {
        }
    }
}
