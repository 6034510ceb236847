namespace EvveTra.Switching.Services.Devices
{
    /// <summary>
    /// Describe what has been added or updated from the DeviceScanner
    /// </summary>
    public enum DeviceScannerAction
    {
        /// <summary>
        /// Raised for a device not reported before in the scan.
        /// </summary>
        Added,
        Updated,

        // The Studio's names for the same actions.
        Add = Added,
        AddedOrUpdated = Added,
        Update = Updated
    }
}
