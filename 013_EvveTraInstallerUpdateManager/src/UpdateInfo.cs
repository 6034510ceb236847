/*
 * Carries the version string of a release found by an update check.
 */
namespace EvveTra.Installer.UpdateManager
{
    public class UpdateInfo
    {
        public string Version { get; set; }
    }
}
