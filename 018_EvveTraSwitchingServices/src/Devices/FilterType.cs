namespace EvveTra.Switching.Services.Devices
{
    /// <summary>
    /// Tells whether a device passes by having or by lacking the filter bit.
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Device must not have the configured filter bit
        /// </summary>
        Exclude,

        /// <summary>
        /// Device must have the configured filter bit
        /// </summary>
        Include
    }
}
