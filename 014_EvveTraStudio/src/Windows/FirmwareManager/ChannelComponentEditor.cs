using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvveTra.Studio.Features.FirmwareManager;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Windows.FirmwareManager
{
    /// <summary>
    /// Opens the component editor for the component of a channel of the channel group being
    /// created or edited, as the unit type editor window does for the unit component: the edits go
    /// to a clone, which replaces the channel's component on a save or a true dialog result.
    /// </summary>
    internal static class ChannelComponentEditor
    {
        public static void Show(Window owner, FirmwareManagerViewModel firmwareManager, ChannelInfoViewModel channelInfo, IEnumerable<HardwareTypeViewModel> hardwareTypes)
        {
            // The channel's expressions may name the hardware types of its group.
            channelInfo.Component.AvailableHardware = hardwareTypes.ToList();
            var clone = (ComponentInfoViewModel)channelInfo.Component.Clone();
            var viewModel = new ComponentEditorWindowViewModel(firmwareManager, channelInfo.Component, clone, true);
            var window = new ComponentEditorWindow(viewModel) { Owner = owner };
            viewModel.SaveComponentRequested += () => channelInfo.Component = clone;
            viewModel.SaveComponentAndCloseRequested += () =>
            {
                channelInfo.Component = clone;
                window.Close();
            };

            if (window.ShowDialog() == true)
            {
                channelInfo.Component = clone;
            }
        }
    }
}
