/*
 * Extends the shared cloud Settings with the connection string, container name and switching
 * folder for package storage.
 */
using EvveTra.Infrastructure.Cloud.Common;

namespace EvveTra.Studio.Infrastructure
{
    public class CustomSettings : Settings
    {
        public string PackageStorageConnectionString { get; set; }
        public string PackageStorageContainerName { get; set; }
        public string PackageStorageSwitchingFolder { get; set; }
    }
}
