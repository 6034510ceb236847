namespace EvveTra.Studio.Queries
{
    /// <summary>
    /// The outcome of a check for newer firmware: the installed and the newest available bundle
    /// version, and where to read about it.
    /// </summary>
    public class FirmwareCheckResult
    {
        public string InstalledVersion { get; set; }

        public string AvailableVersion { get; set; }

        public string Link { get; set; }
    }
}
