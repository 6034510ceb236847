/*
 * Backs the edit-channel-group window. It holds an UpdateChannelGroupRequest and editors for
 * hardware types and in/out channels, and exposes label text from resource classes. It offers one
 * command that runs only when no validation errors are recorded. That command dispatches an
 * UpdateChannelGroupCommand with the request and the shared Messenger, then asks through the same
 * Messenger for the window to close.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using EvveTra.Studio.Commands.ChannelGroups;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.ViewModels.Resources.FirmwareManager;
using EvveTra.Windows.Core.Commands;
using ResourcesEditChannelGroupWindowRes = EvveTra.Studio.ViewModels.Resources.FirmwareManager.EditChannelGroupWindowRes;

namespace EvveTra.Studio.Models.FirmwareManager;

public class EditChannelGroupWindowModel : InfrastructureViewModel
{
    public static string Title => ResourcesEditChannelGroupWindowRes.Title;
    public static string NameLabelText => CommonRes.Name;
    public static string NumberOfChannelsLabelText => CommonRes.NumberOfChannels;
    public static string InChannelTabText => CommonRes.InChannel;
    public static string OutChannelTabText => CommonRes.OutChannel;
    public static string SaveButtonText => CommonRes.Save;
    public static string CancelButtonText => CommonRes.Cancel;
    public static string VisibilityExpressionLabelText => CreateChannelGroupWindowRes.VisibilityExpressionLabelText;
    public static string AbbreviationLabelText => CommonRes.AbbreviationLabelText;
    public static string IsDefaultExpandedInProjectExplorerLabelText => CommonRes.IsDefaultExpandedLabelText;
    public UpdateChannelGroupRequest UpdateRequest { get; set; }
    public ICommand UpdateCommand { get; set; }
    public string ChannelHardwareTypesTabText => CreateChannelGroupWindowRes.ChannelHardwareTypesTabText;
    public HardwareTypeCollectionEditorViewModel ChannelHardwareEditor { get; set; }
    public ChannelInfoEditorViewModel InChannelEditor { get; set; }
    public ChannelInfoEditorViewModel OutChannelEditor { get; set; }
    public FirmwareManagerViewModel FirmwareManager { get; set; }

    public EditChannelGroupWindowModel()
    {
        ValidationErrors = new ObservableCollection<ValidationError>();
        UpdateRequest = new UpdateChannelGroupRequest();
        // The save action runs the update before sending the close message. Its can-execute check
        // reads IsValid, so the command is disabled while ValidationErrors holds any entry.
        UpdateCommand = new RelayCommand(() =>
        {
            UpdateChannelGroup();
            CloseWindow();
        }, () => IsValid);
    }

    private void UpdateChannelGroup()
    {
        Command(new UpdateChannelGroupCommand(UpdateRequest, Messenger));
    }

    private void CloseWindow()
    {
        Messenger.Send(new CloseWindowMessage());
    }

    public ObservableCollection<ValidationError> ValidationErrors { get; set; }

    /// <summary>
    /// A null collection also counts as invalid, so assigning null to ValidationErrors blocks
    /// saving rather than throwing.
    /// </summary>
    public bool IsValid => ValidationErrors != null && !ValidationErrors.Any();

    /// <summary>
    /// Has no members; receivers recognise the message by its type alone when it is sent through
    /// Messenger.
    /// </summary>
    public class CloseWindowMessage
    {
    }
}
