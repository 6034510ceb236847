/*
 * Holds one channel together with the list of hardware-support entries that conflict with it; the
 * list starts empty for callers to fill.
 */
using System.Collections.Generic;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public class ChannelHardwareConflictViewModel
    {
        public ChannelViewModel Channel { get; private set; }

        public List<HardwareTypeSupportViewModel> ConflictingHardwareSupport { get; private set; }

        public ChannelHardwareConflictViewModel(ChannelViewModel channel)
        {
            Channel = channel;

            ConflictingHardwareSupport = new List<HardwareTypeSupportViewModel>();
        }
    }
}
