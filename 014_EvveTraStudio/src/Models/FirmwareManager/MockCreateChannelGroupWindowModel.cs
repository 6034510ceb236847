/*
 * Subclass of CreateChannelGroupWindowModel. Its constructor presets the create request with a
 * name, 16 channels and visibility expression TRUE, and replaces both channel editors with
 * MockChannelInfoEditorViewModel instances.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Models.FirmwareManager;

public class MockCreateChannelGroupWindowModel : CreateChannelGroupWindowModel
{
    public MockCreateChannelGroupWindowModel()
    {
        CreateRequest = new CreateChannelGroupRequest
        {
            Name = "Den nya gruppen",
            NumberOfChannels = 16,
            VisibilityExpression = "TRUE",
        };

        InChannelEditor = new MockChannelInfoEditorViewModel();
        OutChannelEditor = new MockChannelInfoEditorViewModel();
    }

    /// <summary>
    /// Builds an editor over a ChannelInfo whose ComponentInfo is constructed with null, passing
    /// empty hardware type collections.
    /// </summary>
    private static ChannelInfoEditorViewModel CreateInChannelEditor()
    {
        return new ChannelInfoEditorViewModel(new ChannelInfoViewModel(new ChannelInfo
        {
            Component = new ComponentInfo(null)
        }, new List<HardwareType>()), new ObservableCollection<HardwareType>(), new List<HardwareType>());
    }
}
