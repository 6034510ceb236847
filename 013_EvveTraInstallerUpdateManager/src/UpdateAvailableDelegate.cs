/*
 * Signature for handlers told about a newly found release's version.
 */
namespace EvveTra.Installer.UpdateManager
{
    public delegate void UpdateAvailableDelegate(UpdateInfo updateInfo);
}
