namespace EvveTra.Studio.Queries
{
    /// <summary>
    /// The outcome of the firmware check at start: the newer released bundle that was installed,
    /// and where to read about the update.
    /// </summary>
    public class FirmwareCheckResult
    {
        public string InstalledVersion { get; set; }

        public string Link { get; set; }
    }
}
