/*
 * Callback given a scanned device and whether it was added or updated.
 */
namespace EvveTra.Switching.Services.Devices
{
    public delegate void DevicesChangeDelegate(DeviceInfo unitScannerResult, DeviceScannerAction action);
}
