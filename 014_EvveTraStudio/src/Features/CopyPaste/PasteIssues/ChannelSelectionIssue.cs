namespace EvveTra.Studio.Features.CopyPaste.PasteIssues;

using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Represents an issue that requires the user to pick a channel that should be pasted into.
/// </summary>
public abstract class ChannelSelectionIssue : InfrastructureViewModel, IPasteIssue
{
    /// <summary>
    /// Backing field for SelectedChannel. It may be null until the user picks an entry, and
    /// HasResolution and SelectChannelButtonText both handle that case.
    /// </summary>
    private ChannelOption _selectedChannel;
    private bool _hasDuplicateChannel;
    private bool _isValid;
    private string _validationMessage;
    private readonly ProjectViewModel _project;
    private readonly ChannelOptionsValidator _channelOptionsValidator;
    private readonly ChannelSelectionIssueValidator _issueValidator;

    /// <summary>
    /// Description displayed in the view.
    /// </summary>
    public abstract string Description { get; }

    /// <summary>
    /// Copied channel.
    /// </summary>
    public ChannelNode ChannelNode { get; set; }

    /// <summary>
    /// Complete schema the channels are get fromm.
    /// </summary>
    public ClipboardSchema ClipboardSchema { get; set; }

    /// <summary>
    /// Pseudo option with an empty Guid. When it is selected, Resolve removes the copied channel
    /// from the clipboard schema instead of remapping it. It is always the first entry in
    /// ChannelOptions.
    /// </summary>
    public ChannelOption IgnoreChannelOption { get; private set; }

    /// <summary>
    /// Elements for the drop down to pick by the user.
    /// </summary>
    public IEnumerable<ChannelOption> ChannelOptions { get; private set; }

    /// <summary>
    /// Selected channel from the drop down.
    /// </summary>
    public ChannelOption SelectedChannel
    {
        get
        {
            return _selectedChannel;
        }
        set
        {
            // Reference comparison, so selecting the same option again raises no notification and
            // does not trigger revalidation.
            if (_selectedChannel == value)
            {
                return;
            }

            _selectedChannel = value;
            RaisePropertyChanged(() => SelectedChannel);
            // The button text is derived from SelectedChannel, so it has to be refreshed here as
            // well.
            RaisePropertyChanged(() => SelectChannelButtonText);
        }
    }

    /// <summary>
    /// Gets whether the issue was already resolved or not. The resolution is able to actually resolve the issue.
    /// A selected channel does not have to resolve the issue. This depends on selection.
    /// </summary>
    public bool HasResolution
    {
        get
        {
            // Issue-level validation and duplicate detection take priority. A leaf option that is
            // valid on its own still cannot resolve the issue if either of them fails.
            if (!IsValid || HasDuplicateChannel)
            {
                return false;
            }

            if (SelectedChannel == null)
            {
                return false;
            }

            // Only a valid leaf option counts. A module entry that still has children is never a
            // resolution, even when selected.
            return SelectedChannel.IsResolved;
        }
    }

    /// <summary>
    /// Gets whether the warning icon next to the drop down menu should be visible or not.
    /// </summary>
    public bool ShowWarningIcon
    {
        get
        {
            // Mirrors the first condition of HasResolution, so the warning icon is shown exactly
            // when those checks block the resolution.
            return !IsValid || HasDuplicateChannel;
        }
    }

    /// <summary>
    /// Gets or sets whether the selected channel already got selected once before.
    /// </summary>
    public bool HasDuplicateChannel
    {
        get
        {
            return _hasDuplicateChannel;
        }
        set
        {
            if (_hasDuplicateChannel == value)
            {
                return;
            }

            _hasDuplicateChannel = value;
            RaisePropertyChanged(() => HasDuplicateChannel);
            // ShowWarningIcon and WarningIconToolTip are computed from this flag, so both must be
            // notified when it changes.
            RaisePropertyChanged(() => ShowWarningIcon);
            RaisePropertyChanged(() => WarningIconToolTip);
        }
    }

    /// <summary>
    /// Gets whether the issue is valid or not.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return _isValid;
        }
        set
        {
            if (_isValid == value)
            {
                return;
            }

            _isValid = value;
            RaisePropertyChanged(() => IsValid);
            // WarningIconToolTip is not raised here. It only changes visibly through
            // ValidationMessage, which the validator sets together with IsValid.
            RaisePropertyChanged(() => ShowWarningIcon);
        }
    }

    /// <summary>
    /// Gets the tool tip text for the warning icon.
    /// </summary>
    public string WarningIconToolTip
    {
        get
        {
            // A duplicate selection wins over the validation message when both apply.
            if (HasDuplicateChannel)
            {
                return MainWindowRes.ResolvePasteIssues_DuplicateSelectedChannelsErrorMessage;
            }

            if (!IsValid)
            {
                return ValidationMessage;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Gets or sets the specific validation message that can explain what exactly
    /// makes this resolution issue invalid.
    /// </summary>
    public string ValidationMessage
    {
        get
        {
            return _validationMessage;
        }
        set
        {
            if (_validationMessage == value)
            {
                return;
            }

            _validationMessage = value;
            RaisePropertyChanged(() => ValidationMessage);
            RaisePropertyChanged(() => WarningIconToolTip);
        }
    }

    /// <summary>
    /// Gets the text that is displayed in the drop down box when the user does not select anything yet.
    /// </summary>
    public string SelectedChannelPlaceholderText
    {
        get
        {
            return MainWindowRes.ChannelSelectionIssue_SelectedChannelPlaceholderText;
        }
    }

    /// <summary>
    /// Gets the resolve label text.
    /// </summary>
    public string ResolveLabelText
    {
        get
        {
            return MainWindowRes.ChannelSelectionIssue_ResolveLabelText;
        }
    }

    /// <summary>
    /// Gets the channel selection button text.
    /// </summary>
    public string SelectChannelButtonText
    {
        get
        {
            if (SelectedChannel == null)
            {
                return SelectedChannelPlaceholderText;
            }

            return SelectedChannel.FullTitle;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelSelectionIssue"/> class.
    /// For design purpose only.
    /// </summary>
    protected ChannelSelectionIssue()
    {
        // The parameterless constructor leaves the project, validators and IgnoreChannelOption
        // unset. Resolve, Init and the validation would fail on such an instance.
        CreateDesignTimeData();
    }

    /// <summary>
    /// Creates design time data.
    /// </summary>
    private void CreateDesignTimeData()
    {
        var firstLevelChildren = new ChannelOption
        {
            Title = "Module Foo"
        };

        // Setting ChannelOptionParent on each child makes FullTitle include the module name, for
        // example "Module Foo, Channel 5".
        firstLevelChildren.Children = new[]
        {
            new ChannelOption { Title = "Channel 5", IsValid = false, ChannelOptionParent = firstLevelChildren },
            new ChannelOption { Title = "The reeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeealllllly long channel name", IsValid = true, ChannelOptionParent = firstLevelChildren }
        };

        ChannelOptions = new[]
        {
            firstLevelChildren
        };

        ChannelNode = new ChannelNode
        {
            UnitName = "The reaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaallllly long unit name",
            ChannelName = "Channel 6"
        };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelSelectionIssue"/> class.
    /// </summary>
    /// <param name="channelNode">The copied channel.</param>
    /// <param name="schema">The complete schema the channel got copied from.</param>
    /// <param name="project">THe current project.</param>
    protected ChannelSelectionIssue(ChannelNode channelNode, ClipboardSchema schema, ProjectViewModel project)
    {
        ChannelNode = channelNode;
        ClipboardSchema = schema;
        _project = project;
        // The option validator runs inside CreateChannelOptions, so it has to exist before that
        // call.
        _channelOptionsValidator = new ChannelOptionsValidator(project, QueryExecutor, channelNode, schema);
        // Issue validation is not run here. It starts in Init, so a derived class can finish its
        // own construction first.
        _issueValidator = new ChannelSelectionIssueValidator(project, QueryExecutor, schema, CommandExecutor);

        CreateChannelOptions();
    }

    /// <summary>
    /// Creates the channel options.
    /// </summary>
    private void CreateChannelOptions()
    {
        IgnoreChannelOption = new ChannelOption()
        {
            Id = Guid.Empty,
            Title = MainWindowRes.ChannelSelectionIssue_IgnoreChannelOptionTitle,
            IsValid = true
        };

        // ChannelOptions is a lazy Concat. GetChannelOptions runs and validates again on each
        // enumeration, producing new option instances every time. A SelectedChannel taken from one
        // enumeration is therefore not reference-equal to the options of the next one.
        ChannelOptions = new[] {IgnoreChannelOption}.Concat(GetChannelOptions());
    }

    private IEnumerable<ChannelOption> GetChannelOptions()
    {
        // Only units of the same unit type as the copied channel are offered. Units are ordered by
        // Id, and channels by group name and then number, which keeps the drop-down order stable.
        var options = _project.Units.Where(x => x.Model.UnitType.Id == ChannelNode.UnitTypeId)
                                    .OrderBy(x => x.Id)
                                    .Select(u => new ChannelOption
                                    {
                                        Id = u.Guid,
                                        ChannelId = u.Id,
                                        Title = u.Name,
                                        Children = u.ChannelGroups.Where(cg => cg.ChannelGroupId == ChannelNode.ChannelGroupId && cg.IsVisible)
                                                                   .SelectMany(cg => cg.Channels)
                                                                   .OrderBy(x => x.UnitChannelGroup.Name)
                                                                   .ThenBy(x => x.Number)
                                                                   .Select(x => new ChannelOption
                                                                   {
                                                                   Id = x.Guid,
                                                                   ChannelId = x.Id,
                                                                   ChannelGroupId = x.UnitChannelGroup.ChannelGroupId,
                                                                   Title = $"{x.UnitChannelGroup.Name} : {x.Name}"
                                                                   })
                                                                   .ToArray()
                                    })
                                    .ToArray();

        // Parent links are set after construction because the object initializer cannot refer to
        // the option it is creating. FullTitle and parent-based validation depend on these links.
        foreach (var option in options)
        {
            foreach (var channelOption in option.Children)
            {
                channelOption.ChannelOptionParent = option;
            }
        }

        // Only leaf channel options are validated. Module entries keep IsValid false, so they are
        // never resolvable and are shown by their children.
        _channelOptionsValidator.Validate(options.SelectMany(x => x.Children));

        return options;
    }

    /// <summary>
    /// Initializes the instance.
    /// </summary>
    public void Init()
    {
        _issueValidator.Validate(this);
        // The handler is attached after the first validation, so the initial Validate call cannot
        // re-enter it. Calling Init twice would attach a second handler and validate twice per
        // change.
        PropertyChanged += OnPropertyChanged;
    }

    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(SelectedChannel))
        {
            _issueValidator.Validate(this);
        }
    }

    /// <summary>
    /// Resolves the issue.
    /// </summary>
    public void Resolve()
    {
        // Reference comparison against the ignore pseudo option. Ignoring drops the copied channel
        // from the schema so that it is not pasted.
        if (SelectedChannel == IgnoreChannelOption)
        {
            ClipboardSchema.Channels.Remove(this.ChannelNode);
            return;
        }

        // SelectedChannel is not null-checked here. Resolve assumes a resolving selection exists,
        // for example when HasResolution is true.
        ChannelNode.ChannelGuid = SelectedChannel.Id;
        ChannelNode.ChannelId = SelectedChannel.ChannelId;
    }
    /// <summary>
    /// Represents a possible channel the user can select for the resolution.
    /// </summary>
    public class ChannelOption : InfrastructureViewModel
    {
        private bool _isExpanded;
        private bool _isUsed;

        /// <summary>
        /// Gets or sets the id of channel.
        /// Usually empty here.
        /// </summary>
        public uint ChannelId { get; set; }

        /// <summary>
        /// Gets or sets the id of channel group
        /// Usually empty here.
        /// </summary>
        public Guid? ChannelGroupId { get; set; }

        /// <summary>
        /// Gets or sets the project guid of the channel.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the title of the channel option.
        /// E.g. channel name.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets Title including all parent Titles.
        /// </summary>
        public string FullTitle
        {
            get
            {
                // Recursion builds "Parent, Child" titles. An option without a parent returns only
                // its own Title.
                if (ChannelOptionParent != null) {
                    return $"{ChannelOptionParent.FullTitle}, {Title}";
                }

                return Title;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded. This is used to display hierarchical data.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        /// <summary>
        /// Gets whether the option is a resolution (if this option is selected as final resolution) or not.
        /// </summary>
        public bool IsResolved
        {
            get
            {
                // A leaf that passed validation resolves the issue. IsUsed is not taken into
                // account here, unlike in CanBeSelected.
                return !Children.Any() && IsValid;
            }
        }

        /// <summary>
        /// Gets whether the option can be selected as the resolution or not.
        /// </summary>
        public bool CanBeSelected
        {
            get
            {
                return !IsUsed && !Children.Any() && IsValid;
            }
        }

        /// <summary>
        /// Gets whether the option should be displayed as a disabled option or not.
        /// </summary>
        public bool ShowAsDisabled
        {
            get
            {
                // A module entry with children is shown disabled only when it is used. An invalid
                // leaf is always shown disabled.
                return IsUsed || (!CanBeSelected && !Children.Any());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is used.
        /// </summary>
        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }
            set
            {
                if (_isUsed == value)
                {
                    return;
                }

                _isUsed = value;
                // IsUsed has no notification of its own. Only the properties derived from it are
                // raised.
                RaisePropertyChanged(() => ShowAsDisabled);
                RaisePropertyChanged(() => CanBeSelected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets true if the validation message should be shown.
        /// </summary>
        public bool ShowValidationMessage
        {
            get
            {
                return !IsValid;
            }
        }

        /// <summary>
        /// Gets or sets the validation message.
        /// </summary>
        public string ValidationMessage { get; set; }

        /// <summary>
        /// Gets or sets the children.
        /// This is used for hierarchical data.
        /// </summary>
        public IEnumerable<ChannelOption> Children { get; set; }

        /// <summary>
        /// Gets or sets the channel option parent.
        /// This is required to link chained channels between each other to allow validation for these channels.
        /// This is optional.
        /// </summary>
        public ChannelOption ChannelOptionParent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelOption"/> class.
        /// </summary>
        public ChannelOption()
        {
            // An empty array, so the Children.Any() checks never see null unless a caller assigns
            // null.
            Children = new ChannelOption[0];
            RefreshExpansionStateWhenNeeded();
            NotifyOfChangedExpansionStateWhenNeeded();
        }

        private void RefreshExpansionStateWhenNeeded()
        {
            RegisterMessage<ChannelOptionExpansionStateChanged>(message =>
            {
                // Options are matched by Guid and ChannelId rather than by reference. Separately
                // created instances of the same option, as produced by the lazy ChannelOptions,
                // then share their expansion state.
                if (message.Option.Id == Id && message.Option.ChannelId == this.ChannelId)
                {
                    IsExpanded = message.Option.IsExpanded;
                }
            });
        }

        private void NotifyOfChangedExpansionStateWhenNeeded()
        {
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(IsExpanded))
                {
                    // Every expansion change is broadcast. Receivers whose state already matches
                    // return early in the IsExpanded setter, which stops the broadcast from
                    // bouncing back and forth.
                    Messenger.Send(new ChannelOptionExpansionStateChanged { Option = this });
                }
            };
        }

        public class ChannelOptionExpansionStateChanged
        {
            public ChannelOption Option { get; set; }
        }

    }
}
