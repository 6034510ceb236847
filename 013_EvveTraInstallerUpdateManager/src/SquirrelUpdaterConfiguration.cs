/*
 * Squirrel updater settings: package location and polling interval, one hour unless set.
 */
using System;

namespace EvveTra.Installer.UpdateManager
{
    public class SquirrelUpdaterConfiguration
    {
        public string PackageUri { get; set; }

        public TimeSpan UpdateInterval { get; set; } = TimeSpan.FromHours(1.0);
    }
}
