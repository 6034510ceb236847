using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The firmware bundles the Studio knows, local and cloud, and the one that is active.
    /// </summary>
    public interface IFirmwareManager
    {
        event Action<FirmwareBundle> OnFirmwareInstalled;
        event Action<FirmwareBundle> OnFirmwareUnInstalled;
        event Action<FirmwareBundle> OnActiveFirmwareChanged;

        IEnumerable<FirmwareBundle> FirmwareBundles { get; }

        FirmwareBundle ActiveFirmwareBundle { get; }

        Task Initialize();

        void ChangeActiveFirmware(FirmwareBundle firmwareBundle);

        void FirmwareInstalled(FirmwareBundle firmwareBundle);

        void FirmwareUnInstalled(FirmwareBundle firmwareBundle);
    }
}
