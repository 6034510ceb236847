/*
 * Subclass built through the protected base constructor, so the commands exist but UnitType and
 * FirmwareManager stay unset. It only fills ChannelGroups with three fixed groups: the first has
 * 16 channels and cannot be removed, and the other two can.
 */
using EvveTra.Studio.Model;
using System.Collections.ObjectModel;

namespace EvveTra.Studio.Models.FirmwareManager;

public class MockUnitTypeEditorModel : UnitTypeEditorModel
{
    public MockUnitTypeEditorModel()
    {
        ChannelGroups = new ObservableCollection<ChannelGroup>()
        {
            new ChannelGroup()
            {
                Name = ChannelGroupResources.DefaultPhysicalChannelsGroupName,
                NumberOfChannels=16,
                ShouldBeRemovable=false
            },
            new ChannelGroup()
            {
                Name = "WiFi",
                ShouldBeRemovable=true
            },
            new ChannelGroup()
            {
                Name = "GSM",
                ShouldBeRemovable=true
            },
        };
    }
}
