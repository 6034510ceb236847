/*
 * Carries the values sent with an update. Unlike CreateChannelGroupRequest, it adds an id, a sort
 * order index and a project-explorer expansion flag. Its HardwareTypes collection is not
 * initialised, so it stays null until assigned.
 */
using System;
using System.Collections.ObjectModel;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Models.FirmwareManager;

public class UpdateChannelGroupRequest
{
    public Guid ChannelGroupId { get; set; }

    public string Name { get; set; }
    public int NumberOfChannels { get; set; }
    public UnitType UnitType { get; set; }

    public ObservableCollection<HardwareType> HardwareTypes { get; set; }

    public ChannelInfo InChannel { get; set; }
    public ChannelInfo OutChannel { get; set; }

    public string VisibilityExpression { get; set; }

    public string Abbreviation { get; set; }

    public int SortOrderIndex { get; set; }

    public bool IsDefaultExpandedInProjectExplorer { get; set; }
}
