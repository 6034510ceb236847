/*
 * Backs the create-channel-group window. It holds the request being edited, label texts read from
 * resource classes, editor view models for hardware types and for the in and out channels, and a
 * collection of validation errors. The create command is enabled only while that collection exists
 * and is empty. When it runs, it dispatches a CreateChannelGroupCommand built from the request and
 * the messenger, then sends a close message so the window can shut.
 */
using EvveTra.Studio.Commands.ChannelGroups;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.ViewModels.Resources.FirmwareManager;
using EvveTra.Windows.Core.Commands;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Models.FirmwareManager
{
    public class CreateChannelGroupWindowModel : InfrastructureViewModel
    {
        /// <summary>
        /// Empty marker type sent through the Messenger as the signal to close the window.
        /// </summary>
        public class CloseWindowMessage { }
        public CreateChannelGroupRequest CreateRequest { get; set; }
        public ICommand CreateCommand { get; set; }
        public static string Title => CreateChannelGroupWindowRes.Title;
        public static string NameLabelText => CommonRes.Name;
        public static string NumberOfChannelsLabelText => CommonRes.NumberOfChannels;
        public string ChannelHardwareTypesTabText => CreateChannelGroupWindowRes.ChannelHardwareTypesTabText;
        public static string InChannelTabText => CommonRes.InChannel;
        public static string OutChannelTabText => CommonRes.OutChannel;
        public static string SaveButtonText => CommonRes.Save;
        public static string CancelButtonText => CommonRes.Cancel;
        public static string VisibilityExpressionLabelText => CreateChannelGroupWindowRes.VisibilityExpressionLabelText;
        public static string AbbreviationLabelText => CreateChannelGroupWindowRes.AbbreviationLabel;
        public HardwareTypeCollectionEditorViewModel ChannelHardwareEditor { get; set; }
        public ChannelInfoEditorViewModel InChannelEditor { get; set; }
        public ChannelInfoEditorViewModel OutChannelEditor { get; set; }
        public FirmwareManagerViewModel FirmwareManager { get; set; }
        public UnitType UnitType { get; set; }
        public ObservableCollection<ValidationError> ValidationErrors { get; set; }
        /// <summary>
        /// Returns false when ValidationErrors is null, so replacing the collection with null
        /// disables creation instead of throwing.
        /// </summary>
        public bool IsValid => ValidationErrors != null && !ValidationErrors.Any();

        public CreateChannelGroupWindowModel()
        {
            ValidationErrors = new ObservableCollection<ValidationError>();
            CreateRequest = new CreateChannelGroupRequest();
            // The group is created first and the window is closed only afterwards. The second
            // delegate gates execution on IsValid.
            CreateCommand = new RelayCommand(() =>
            {
                CreateChannelGroup();
                CloseWindow();
            }, () => IsValid);
        }

        private void CreateChannelGroup()
        {
            // Command and Messenger come from the base class, and the messenger is also handed to
            // the command itself.
            Command(new CreateChannelGroupCommand(CreateRequest, Messenger));
        }

        private void CloseWindow()
        {
            Messenger.Send(new CloseWindowMessage());
        }
    }
}
