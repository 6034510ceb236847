/*
 * Holds one row of the upgradeability list: a "major.minor" version string and whether it is
 * marked. Neither property raises change notifications.
 */
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels
{
    public class BinaryFileUpgradeabilityViewModel : ViewModelBase
    {
        public BinaryFileUpgradeabilityViewModel(string version, bool isUpgradeable)
        {
            this.Version = version;
            this.IsUpgradeable = isUpgradeable;
        }

        public bool IsUpgradeable { get; set; }
        public string Version { get; set; }
    }
}
