/*
 * Groups the current and future version strings with the releases to apply.
 */
namespace EvveTra.Installer.UpdateManager
{
    public class VersionInfo
    {
        public string CurrentVersion { get; set; }
        public string FutureVersion { get; set; }
        public ReleaseEntry[] ReleasesToApply { get; set; }
    }
}
