/*
 * Carries the inputs for creating a channel group: the unit type, the available and unit hardware
 * types, the in and out channel settings, a cap on channel hardware types, and the firmware
 * manager and current firmware view models.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvveTra.Studio.Models.FirmwareManager
{
    public class CreateChannelGroupWindowData
    {
        public UnitType UnitType { get; set; }
        public ObservableCollection<HardwareType> HardwareTypes { get; set; }
        public ChannelInfo InChannel { get; set; }
        public ChannelInfo OutChannel { get; set; }
        public uint MaxNumberOfChannelHardwareTypes { get; set; }
        public FirmwareManagerViewModel FirmwareManager { get; set; }
        public FirmwareViewModel CurrentFirmware { get; set; }
        public List<HardwareType> UnitHardwareTypes { get; set; }
    }
}
