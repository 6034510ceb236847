/*
 * Lets the user add and remove the channel setting groups of a ChannelInfo, with each removal
 * confirmed through a message instead of a direct call from the model to the view. The model's
 * remove command sends a ConfirmGroupRemovalMessage on the messenger under the model's own token.
 * The editor control registers for that message with the same token when its DataContext is set
 * and again on each Loaded, shows a Yes/No dialog and, on Yes, calls RemoveGroup on the model. The
 * command's can-execute check keeps groups that a channel setting uses from being offered for
 * removal.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using EvveTra.Studio.Model;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Controls
{
    public class ChannelSettingGroupsEditorModel : InfrastructureViewModel
    {
        public static string EnglishNameHeaderText
        {
            get { return ChannelSettingGroupsEditorRes.EnglishNameHeaderText; }
        }

        public static string SwedishNameHeaderText
        {
            get { return ChannelSettingGroupsEditorRes.SwedishNameHeaderText; }
        }

        public static string IsActiveHeaderText
        {
            get { return ChannelSettingGroupsEditorRes.IsActiveHeaderText; }
        }

        public ChannelInfo ChannelInfo { get; set; }

        public System.Windows.Input.ICommand AddGroupCommand { get; set; }

        public System.Windows.Input.ICommand ConfirmGroupRemovalCommand { get; set; }

        public object MessengerToken { get; }

        /// <summary>
        /// Each instance gets its own token object, so a confirmation request reaches only editors
        /// registered with this model's token and not editors bound to other models.
        /// </summary>
        protected ChannelSettingGroupsEditorModel()
        {
            MessengerToken = new object();
        }

        /// <summary>
        /// Chaining to the protected constructor creates the token before the commands that send
        /// messages with it.
        /// </summary>
        public ChannelSettingGroupsEditorModel(ChannelInfo channelInfo)
            : this()
        {
            this.ChannelInfo = channelInfo;
            this.CreateCommands();
        }

        private void CreateCommands()
        {
            AddGroupCommand = new EvveTra.Windows.Core.Commands.RelayCommand(AddGroup);
            ConfirmGroupRemovalCommand = new EvveTra.Windows.Core.Commands.RelayCommand<ChannelSettingGroup>(ConfirmGroupRemoval, CanRemoveGroup);
        }

        private void AddGroup()
        {
            ChannelInfo.ChannelSettingGroups.Add(new ChannelSettingGroup(this.ChannelInfo));
        }

        private void ConfirmGroupRemoval(ChannelSettingGroup group)
        {
            Messenger.Send(new ConfirmGroupRemovalMessage(group), this.MessengerToken);
        }

        /// <summary>
        /// The command reports that it cannot execute for a group used by a channel setting, so
        /// controls bound to the command disable removal of that group.
        /// </summary>
        private static bool CanRemoveGroup(ChannelSettingGroup group)
        {
            return !group.IsUsedByChannelSetting;
        }

        public void RemoveGroup(ChannelSettingGroup group)
        {
            ChannelInfo.ChannelSettingGroups.Remove(group);
        }

        public class ConfirmGroupRemovalMessage
        {
            public ChannelSettingGroup Group { get; set; }

            public ConfirmGroupRemovalMessage(ChannelSettingGroup group)
            {
                Group = group;
            }
        }
    }

    public class MockChannelSettingGroupsEditorModel : ChannelSettingGroupsEditorModel
    {
        /// <summary>
        /// Builds a ChannelInfo with one active group named in sv-SE and en-GB, using the
        /// parameterless base constructor. CreateCommands is not called, so both commands stay
        /// null.
        /// </summary>
        public MockChannelSettingGroupsEditorModel()
        {
            ChannelInfo = new ChannelInfo();
            ChannelInfo.ChannelSettingGroups = new ObservableCollection<ChannelSettingGroup>
            {
                new ChannelSettingGroup(ChannelInfo)
                {
                    Names = new ObservableCollection<ChannelSettingGroupName>
                    {
                        new ChannelSettingGroupName { LanguageCultureName = "sv-SE", Name = "Gruppen" },
                        new ChannelSettingGroupName { LanguageCultureName = "en-GB", Name = "The Group" }
                    },
                    IsActive = true
                }
            };
        }
    }

    /// <summary>
    /// Interaction logic for ChannelSettingGroupsEditor.xaml
    /// </summary>
    public partial class ChannelSettingGroupsEditor : ExtendedUserControl
    {
        private ChannelSettingGroupsEditorModel _model;

        public ChannelSettingGroupsEditor()
        {
            // The handlers are attached before InitializeComponent, so a DataContext assigned
            // while the XAML loads also reaches OnDataContextChanged.
            this.DataContextChanged += this.OnDataContextChanged;
            this.Loaded += this.OnLoaded;
            this.InitializeComponent();
        }

        /// <summary>
        /// Unloading (the expander or tab that holds this editor closed) drops the registration, so
        /// it is made again each time the editor is shown.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                // Unregistering first removes every registration this editor holds, including the
                // one made in OnDataContextChanged, so it ends up with a single registration for
                // the current model's token.
                this.Messenger.Unregister(this);
                this.Messenger.Register<ChannelSettingGroupsEditorModel.ConfirmGroupRemovalMessage>(
                    this, this._model.MessengerToken, this.ConfirmGroupRemoval);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var model = e.NewValue as ChannelSettingGroupsEditorModel;

            // Any other DataContext leaves _model and the existing registration unchanged.
            if (model != null)
            {
                _model = model;
                this.Messenger.Register<ChannelSettingGroupsEditorModel.ConfirmGroupRemovalMessage>(
                    this, this._model.MessengerToken, this.ConfirmGroupRemoval);
            }
        }

        private void ConfirmGroupRemoval(ChannelSettingGroupsEditorModel.ConfirmGroupRemovalMessage message)
        {
            WpfMessageBoxResult result =
                WpfMessageBox.Show(
                    string.Format(ChannelSettingGroupsEditorRes.ConfirmGroupRemoval_Message,
                                  message.Group.CurrentCultureName),
                    EvveTra.Studio.ViewModels.Resources.ChannelSettingGroupsEditorRes.ConfirmGroupRemoval_Title,
                    WpfMessageBoxButton.YesNo,
                    WpfMessageBoxImage.Question,
                    WpfMessageBoxResult.No);

            // Any answer but Yes leaves the group in ChannelInfo.ChannelSettingGroups.
            if (result == WpfMessageBoxResult.Yes)
            {
                this._model.RemoveGroup(message.Group);
            }
        }
    }
}
