/*
 * Holds one release's version text and its release notes as plain strings.
 */
namespace EvveTra.Installer.UpdateManager
{
    public class ReleaseEntry
    {
        public string Version { get; set; }
        public string ReleaseNotes { get; set; }
    }
}
