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
        /// <summary>
        /// The request comes on the shared messenger; only a channel of the group's own in or out
        /// channel editor is shown.
        /// </summary>
        public static void Show(Window owner, ChannelInfoViewModel channelInfo, FirmwareManagerViewModel firmwareManager,
            ChannelInfoEditorViewModel inChannelEditor, ChannelInfoEditorViewModel outChannelEditor, HardwareTypeCollectionEditorViewModel channelHardwareEditor)
        {
            if (channelInfo != inChannelEditor.ChannelInfo && channelInfo != outChannelEditor.ChannelInfo)
                return;

            // The channel's expressions may name the hardware types of its group and of its unit type.
            channelInfo.Component.AvailableHardware = channelHardwareEditor.HardwareTypes.ToList();
            channelInfo.Component.AvailableUnitHardware = (channelInfo == inChannelEditor.ChannelInfo ? inChannelEditor : outChannelEditor).UnitHardwareTypes;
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
