/*
 * Represents one direction of a channel as a node on the schema designer, building its display
 * texts from the channel, its unit and its channel group. A node is created either from a channel
 * view model, where the direction picks the component info and schema node, or from a stored
 * ChannelNode model. Observers on the channel and its unit then refresh the box texts and send
 * setting changes to connection checks. A main setting change that leaves the channel without this
 * node's direction raises a schema event and resets the channel's settings and hardware support.
 */
using System;
using System.Collections.Generic;
using EvveTra.Infrastructure.Text;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;
using GalaSoft.MvvmLight;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.ViewModels
{
    public class ChannelNodeViewModel : ComponentNodeViewModel
    {
        /// <summary>
        /// True only while this node runs Channel.ResetSettingsAndChangedHardwareSupport. Main
        /// setting changes fired during that reset are ignored, so the reset cannot set itself off
        /// again.
        /// </summary>
        private bool _isResettingHardwareSupportAndSettings;
        // Every node starts with main setting changes handled, until
        // ToggleMainChannelSettingChangeHandling(false) is called.
        private bool _handleMainChannelSettingChanges = true;

        public ChannelViewModel Channel { get; }

        public ChannelDirection Direction { get; }

        /// <summary>
        /// Recomputed on every get, so RefreshBoxText only needs to raise change notification for
        /// bindings to read the new text.
        /// </summary>
        public override string BoxText
        {
            get { return GetBoxText(); }
        }

        public override string BoxDescription
        {
            get { return GetBoxDescription(); }
        }

        public string MainChannelSettingString
        {
            get { return GetMainChannelSettingText(); }
        }

        public string ChannelSettingString
        {
            get { return GetChannelSettingText(); }
        }

        private readonly List<IDisposable> _observerHandles = new List<IDisposable>();

        public ChannelNodeViewModel()
        {
        }

        /// <summary>
        /// Direction must be assigned before InitNode, which uses it to choose Info and
        /// ConnectableSchemaNode. Observers and property listeners are attached last.
        /// </summary>
        public ChannelNodeViewModel(SchemaDesignerViewModel schemaDesigner, ChannelViewModel channel,
                                    ChannelDirection direction,
                                    Func<Connection, ConnectionViewModel> getConnectionVm = null)
            : base(schemaDesigner)
        {
            ExceptionHelper.ThrowIfNull(channel, "channel");
            Channel = channel;
            Direction = direction;
            InitNode();
            SetupProxyProperties(getConnectionVm);
            InitObservers();
            ListenToPropertyChanges();
        }

        /// <summary>
        /// Takes the direction from the channel itself. A channel whose Direction is Both makes
        /// InitNode throw ArgumentException.
        /// </summary>
        public ChannelNodeViewModel(SchemaDesignerViewModel schemaDesigner, ChannelViewModel channel)
            : this(schemaDesigner, channel, channel.Direction)
        {
        }

        /// <summary>
        /// Rebuilds a node from a stored ChannelNode. The base receives the model and info, so
        /// InitNode and SetupProxyProperties are not called here, and the direction comes from the
        /// model. Expressions are evaluated after the observers and listeners exist.
        /// </summary>
        public ChannelNodeViewModel(SchemaDesignerViewModel schemaDesigner, ChannelNode model,
                                    ChannelViewModel channel, ComponentInfoViewModel info,
                                    Func<Connection, ConnectionViewModel> getConnectionViewModel)
            : base(schemaDesigner, model, info, getConnectionViewModel)
        {
            Channel = channel;
            Direction = model.Direction;
            InitObservers();
            ListenToPropertyChanges();
            EvaluateExpressions();
        }

        private void InitNode()
        {
            // Input takes the in-channel component and node, and Output takes the out-channel
            // ones. Both throws, because a node shows only one side.
            switch (Direction)
            {
                case ChannelDirection.Input:
                    Info = Channel.UnitChannelGroup.InChannel.Component;
                    ConnectableSchemaNode = Channel.Channel.InChannelNode;
                    break;
                case ChannelDirection.Output:
                    Info = Channel.UnitChannelGroup.OutChannel.Component;
                    ConnectableSchemaNode = Channel.Channel.OutChannelNode;
                    break;
                case ChannelDirection.Both:
                    throw new ArgumentException("Cannot create a channel node for both directions at once.");
            }
        }

        private void InitObservers()
        {
            // Name, number and direction changes refresh the box texts. In and out setting changes
            // both go to connection checks, whatever this node's direction is. Main setting
            // changes go to the direction check.
            _observerHandles.Add(PropertyObserverConfiguration<ChannelViewModel>.Create(Channel)
                                                              .RegisterHandler(c => c.Direction, c => RefreshBoxText())
                                                              .RegisterHandler(c => c.Number, c => RefreshBoxText())
                                                              .RegisterHandler(c => c.Name, c => RefreshBoxText())
                                                              .RegisterHandler(c => c.InChannelSetting, HandleChannelSettingChanged)
                                                              .RegisterHandler(c => c.OutChannelSetting, HandleChannelSettingChanged)
                                                              .RegisterHandler(c => c.InMainChannelSetting, c => HandleMainChannelSettingChanged())
                                                              .RegisterHandler(c => c.OutMainChannelSetting, c => HandleMainChannelSettingChanged())
                                                              .BuildObserver());
            // The unit name appears in both box texts, so renaming the unit refreshes them too.
            _observerHandles.Add(PropertyObserverConfiguration<UnitViewModel>.Create(Channel.UnitChannelGroup.Unit)
                                                              .RegisterHandler(u => u.Name, u => RefreshBoxText())
                                                              .BuildObserver());
        }

        private void RefreshBoxText()
        {
            RaisePropertyChanged(() => BoxText);
            RaisePropertyChanged(() => BoxDescription);
        }

        private void ListenToPropertyChanges()
        {
            // The node's properties and every hardware type support entry of the channel all
            // report to the same p_PropertyChanged handler.
            foreach (var property in Properties)
            {
                property.PropertyChanged += p_PropertyChanged;
            }
            foreach (var hardwareTypeSupport in Channel.HardwareSupport)
            {
                hardwareTypeSupport.PropertyChanged += p_PropertyChanged;
            }
        }

        private void HandleMainChannelSettingChanged()
        {
            // Returns early while the node is off the schema, while this node's own reset is
            // running, or after handling has been switched off through
            // ToggleMainChannelSettingChangeHandling.
            if (!IsPlacedInSchema || _isResettingHardwareSupportAndSettings || !_handleMainChannelSettingChanges)
            {
                return;
            }
            if (NodeDirectionDiffersFromChannel())
            {
                // The event is raised first, so it reads Channel.ChangedHardwareSupport and
                // Channel.Direction before the reset runs.
                RaiseInvalidChannelDirectionChangeOccurredEvent();
                ResetSettingsAndChangedHardwareSupport();
            }
        }

        public bool NodeDirectionDiffersFromChannel()
        {
            // && binds tighter than ||. For example, an Input node on a channel whose IsInChannel
            // is false gives true, and any Direction other than Input or Output gives false.
            return Direction == ChannelDirection.Input && !Channel.Channel.IsInChannel ||
                   Direction == ChannelDirection.Output && !Channel.Channel.IsOutChannel;
        }

        private void RaiseInvalidChannelDirectionChangeOccurredEvent()
        {
            Schema.OnInvalidChannelDirectionChangeOccurred(Channel.ChangedHardwareSupport, Channel, Direction, Channel.Direction);
        }

        private void ResetSettingsAndChangedHardwareSupport()
        {
            _isResettingHardwareSupportAndSettings = true;
            Channel.ResetSettingsAndChangedHardwareSupport();
            _isResettingHardwareSupportAndSettings = false;
        }

        private void HandleChannelSettingChanged(ChannelViewModel vm)
        {
            CheckConnections(vm);
        }

        private string GetBoxText()
        {
            // Example: an input physical channel with unit Id 3 and channel number 7 gives the
            // uppercased InChannel resource, then " 3:7", then the unit name and the channel name
            // on their own lines, each passed through ToAbbreviatedString(10). If UnitChannelGroup
            // is null, the id part is just ":7" and the unit line is empty.
            return GetChannelGroupAbbreviationPrefix() +
                   (Direction == ChannelDirection.Input ? SchemaDesignerRes.InChannel.ToUpper() : SchemaDesignerRes.OutChannel.ToUpper()) + " " +
                   $"{Channel.UnitChannelGroup?.Unit.Id}:{Channel.Number}" + "\n" +
                   Channel.UnitChannelGroup?.Unit.Name.ToAbbreviatedString(10) + "\n" +
                   Channel.Name.ToAbbreviatedString(10);
        }

        private string GetBoxDescription()
        {
            // Same layout as GetBoxText, but with the full unit and channel names.
            return GetChannelGroupAbbreviationPrefix() +
                   (Direction == ChannelDirection.Input ? SchemaDesignerRes.InChannel.ToUpper() : SchemaDesignerRes.OutChannel.ToUpper()) + " " +
                   $"{Channel.UnitChannelGroup?.Unit.Id}:{Channel.Number}" + "\n" +
                   Channel.UnitChannelGroup?.Unit.Name + "\n" +
                   Channel.Name;
        }

        private string GetChannelGroupAbbreviationPrefix()
        {
            // Physical channels get no prefix. Other groups are prefixed with their abbreviation
            // followed by " : ", or with their name when IsNullOrEmpty holds for the abbreviation.
            if (Channel.Channel.UnitChannelGroup.ChannelGroup.Id == ChannelGroup.WellKnownId.PhysicalChannels)
            {
                return string.Empty;
            }

            if (!Channel.Channel.UnitChannelGroup.ChannelGroup.Abbreviation.IsNullOrEmpty())
            {
                return Channel.Channel.UnitChannelGroup.ChannelGroup.Abbreviation + " : ";
            }
            return Channel.Channel.UnitChannelGroup.ChannelGroup.Name + " : ";
        }

        private string GetMainChannelSettingText()
        {
            // Gives "Name (Id)" for the side that matches Direction, so a null setting yields "
            // ()". Any other direction throws ApplicationException.
            switch (Direction)
            {
                case ChannelDirection.Input:
                    return $"{Channel.InMainChannelSetting?.Name} ({Channel.InMainChannelSetting?.Id})";
                case ChannelDirection.Output:
                    return $"{Channel.OutMainChannelSetting?.Name} ({Channel.OutMainChannelSetting?.Id})";
                default:
                    throw new ApplicationException(
                        "The direction of channel nodes must be either \"Input\" or \"Output\".");
            }
        }

        private string GetChannelSettingText()
        {
            // Same format and rules as GetMainChannelSettingText, applied to the ordinary in or
            // out setting.
            switch (Direction)
            {
                case ChannelDirection.Input:
                    return $"{Channel.InChannelSetting?.Name} ({Channel.InChannelSetting?.Id})";
                case ChannelDirection.Output:
                    return $"{Channel.OutChannelSetting?.Name} ({Channel.OutChannelSetting?.Id})";
                default:
                    throw new ApplicationException(
                        "The direction of channel nodes must be either \"Input\" or \"Output\".");
            }
        }

        protected override void ProtectedHandleSchemaPlacementChanged()
        {
            // Every change of schema placement is passed on to the channel through
            // OnActiveDirectionChanged.
            Channel.OnActiveDirectionChanged();
        }

        public void ToggleMainChannelSettingChangeHandling(bool toggle)
        {
            // Passing false makes HandleMainChannelSettingChanged return early until true is
            // passed again.
            _handleMainChannelSettingChanges = toggle;
        }
    }
}
