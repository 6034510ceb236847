using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    /// <summary>
    /// A portal signal as an item of the project explorer tree (under its portal); removing it
    /// removes the signal from the portal.
    /// </summary>
    public class SignalViewModel : ViewModelBase
    {
        public SignalViewModel(SignalInfoViewModel signal, PortalInfoViewModel portal)
        {
            Signal = signal;
            Portal = portal;
        }

        public SignalInfoViewModel Signal { get; }

        public PortalInfoViewModel Portal { get; }

        public string Name => Signal.Name;
    }
}
