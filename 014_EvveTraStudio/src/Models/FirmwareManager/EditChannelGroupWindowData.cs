using System.Collections.Generic;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Models.FirmwareManager;

/// <summary>
/// Input handed to the edit dialog: the group to edit and the firmware context it belongs to.
/// </summary>
public class EditChannelGroupWindowData
{
    public ChannelGroup ChannelGroup { get; set; }

    /// <summary>
    /// The maximum number of hardware types that a channel can contain. This means that the number of hardware types displayed
    /// in the <see cref="HardwareTypeCollectionEditorView"/> must not be more than this number.
    /// </summary>
    public uint MaxNumberOfChannelHardwareTypes { get; set; }

    /// <summary>
    /// The owning firmware manager and the current firmware give the dialog access to its
    /// surrounding state.
    /// </summary>
    public FirmwareManagerViewModel FirmwareManager { get; set; }

    public FirmwareViewModel CurrentFirmware { get; set; }

    /// <summary>
    /// Hardware types available on the unit, offered as choices for the channel.
    /// </summary>
    public List<HardwareType> UnitHardwareTypes { get; set; }
}
