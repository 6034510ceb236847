using System.Collections.ObjectModel;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Models.FirmwareManager;

/// <summary>
/// Carries the values entered in the create dialog to the command that creates the channel group.
/// </summary>
public class CreateChannelGroupRequest
{
    public string Name { get; set; }
    public int NumberOfChannels { get; set; }
    public UnitType UnitType { get; set; }

    /// <summary>
    /// Any hardware types in this collection will be added to the newly created channel group.
    /// </summary>
    public ObservableCollection<HardwareType> HardwareTypes { get; set; }

    public ChannelInfo InChannel { get; set; }
    public ChannelInfo OutChannel { get; set; }

    public string VisibilityExpression { get; set; }

    public string Abbreviation { get; set; }

    public CreateChannelGroupRequest()
    {
        // The collection starts empty rather than null, so callers can add hardware types without
        // checking first.
        HardwareTypes = new ObservableCollection<HardwareType>();
    }
}
